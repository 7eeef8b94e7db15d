using System;

namespace QuateFen.Helper
{
    /// <summary>
    /// Program-wide notices by topic (e.g. "theme.palette.changed"); a listener subscribes to
    /// Published.
    /// </summary>
    public static class EventBus
    {
        public static event Action<string, object> Published;

        public static void Publish(string topic, object payload)
        {
            Published?.Invoke(topic, payload);
        }
    }
}
