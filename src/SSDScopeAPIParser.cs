/*
 * Plain data shapes for JSON bodies: a request and response pair for asking a download path, and
 * another pair for asking a version, with each response carrying its payload as a nested result
 * object. Only auto-properties are declared, so Newtonsoft.Json writes them under their lowercase
 * names exactly as spelled.
 */
using System.Net;
using static System.Net.WebRequestMethods;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using SSDScopeApp;

namespace SSDScopeApp
{
    #region csharp
    internal class AskDLPath_RequestBody
    {
        public string action { get; set; }
        public string path { get; set; }
        public string tag { get; set; }
        public string category { get; set; }
    }

    internal class AskDLPath_Response
    {
        public string code { get; set; }
        /// <summary>
        /// Nested object holding the download url and its checksum.
        /// </summary>
        public DLPathResult result { get; set; }
    }

    public class DLPathResult
    {
        public string url { get; set; }
        public string checksum { get; set; }
    }

    // RequestBody

    internal class AskVer_RequestBody 
    { 
        public string tag { get; set; } 
        public string category { get; set; } 
        public string lang { get; set; } 
    }

    // Response

    public class AskVer_Response 
    { 
        public string code { get; set; } 
        /// <summary>
        /// Nested object with path, target, checksum, release note and a version pair.
        /// </summary>
        public appVerResult result { get; set; }
    }

    public class appVerResult
    {
        public string path { get; set; }
        /// <summary>
        /// Separate toolbox and xml version strings.
        /// </summary>
        public versions version { get; set; }
        public string target { get; set; }
        public string checksum { get; set; }
        public string releasenote { get; set; }
    }

    public class versions
    {
        public string toolbox { get; set; }
        public string xml { get; set; }
    }
    #endregion csharp
}
