// Stand-in for the CloudNimble.EasyAF packages (not served here): argument checks and the
// configuration base the view model is given.
using System;

namespace CloudNimble.EasyAF.Core
{
    public static class Ensure
    {
        public static void ArgumentNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}

namespace CloudNimble.EasyAF.Configuration
{
    public class ConfigurationBase
    {
    }
}
