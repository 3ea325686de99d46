// Stand-in for the System.Waf.Core package (not served here): a PropertyChanged subscription
// that holds its listener weakly, so the source does not keep the listener alive.
using System.ComponentModel;
using System.Reflection;

namespace System.Waf.Foundation
{
    public static class WeakEvent
    {
        public static class PropertyChanged
        {
            public static void Add(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
            {
                var target = new WeakReference(handler.Target);
                MethodInfo method = handler.Method;
                PropertyChangedEventHandler forward = null;
                forward = (sender, e) =>
                {
                    var listener = target.Target;
                    if (listener == null)
                    {
                        source.PropertyChanged -= forward;
                        return;
                    }
                    method.Invoke(listener, new[] { sender, e });
                };
                source.PropertyChanged += forward;
            }
        }
    }
}
