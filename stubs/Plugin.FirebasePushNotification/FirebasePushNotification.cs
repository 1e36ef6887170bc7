// Stand-in for Plugin.FirebasePushNotification (not served): the phone stand-in delivers the token and the pushes through Raise methods.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static PushNotifications Current { get; } = new PushNotifications();
    }

    public class PushTokenEventArgs : EventArgs
    {
        public PushTokenEventArgs(string token) => Token = token;
        public string Token { get; }
    }

    public class PushDataEventArgs : EventArgs
    {
        public PushDataEventArgs(IDictionary<string, object> data) => Data = data;
        public IDictionary<string, object> Data { get; }
    }

    public class PushNotifications
    {
        public event EventHandler<PushTokenEventArgs> OnTokenRefresh;
        public event EventHandler<PushDataEventArgs> OnNotificationReceived;
        /// <summary>Tapping a push in the phone's tray; there is no tray here, so it is never raised (App's handler is empty).</summary>
        public event EventHandler<PushDataEventArgs> OnNotificationOpened;

        /// <summary>The phone got a (new) push token.</summary>
        public void RaiseTokenRefresh(string token) => OnTokenRefresh?.Invoke(this, new PushTokenEventArgs(token));

        /// <summary>A push arrived with this data (title, body, data_body, gcm.message_id, aps.alert.title...).</summary>
        public void RaiseNotification(IDictionary<string, object> data) => OnNotificationReceived?.Invoke(this, new PushDataEventArgs(data));
    }
}
