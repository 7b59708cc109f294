/*
 * Declares an empty class that has nothing but a parameterless constructor, which does nothing.
 */
using System.Windows;

namespace SSDScopeApp
{
    class ParseDefinedSetting
    {
        public ParseDefinedSetting()
        {

        }
    }
}
