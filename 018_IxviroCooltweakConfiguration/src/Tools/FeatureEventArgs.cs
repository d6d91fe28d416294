/*
 * Carries one feature name as event data; the constructor sets it, and the Feature property can
 * still change it afterwards.
 */
using System;

namespace Ixviro.Cooltweak.Configuration.Tools
{
    public class FeatureEventArgs : EventArgs
    {
        string featureName;

        public string Feature
        {
            get
            {
                return featureName;
            }
            set
            {
                featureName = value;
            }
        }

        public FeatureEventArgs(string feature)
        {
            // Stores the name unchanged, null included.
            Feature = feature;
        }
    }
}
