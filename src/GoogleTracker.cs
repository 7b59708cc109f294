using System.Collections.Generic;

namespace SSDScopeApp
{
    /// <summary>
    /// The older category/action/label form of the analytics tracker. Each event is handed on to
    /// the GA4 tracker: the category names the event and the action, label and value go as its
    /// parameters.
    /// </summary>
    public class GoogleTracker
    {
        private readonly GoogleTracker_GA4 ga4tracker;

        public GoogleTracker(GoogleTracker_GA4 tracker)
        {
            ga4tracker = tracker;
        }

        public void trackEventAsync(string category, string action, string label = null, object value = null)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add(EventParameter.Action, action);
            if (label != null) param.Add("Label", label);
            if (value != null) param.Add("Value", value.ToString());

            string name = category == Category.Function_Use ? EventName.Function : category == Category.Setting ? EventName.Settings : category.Replace(" ", "");
            ga4tracker.trackEventAsync(name, ref param);
        }
    }
}
