// Stand-in for Xamarin.Forms.Vonage (not served): a video session that starts and ends and says so, with no video.
using System;
using System.Collections.ObjectModel;
using Phone = Xamarin.Essentials.Platform;

namespace Xamarin.Forms.Vonage
{
    public enum VonagePublisherVideoType { Camera, ScreenShare }

    public static class CrossVonage
    {
        public static VonageService Current { get; } = new VonageService();
    }

    public class VonageService
    {
        VonagePublisherVideoType publisherVideoType = VonagePublisherVideoType.Camera;
        bool frontCamera = true;

        public string ApiKey { get; set; }
        public string SessionId { get; set; }
        public string UserToken { get; set; }

        /// <summary>Ids of the streams others publish in the session; nobody else joins here.</summary>
        public ObservableCollection<string> StreamIdCollection { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Never raised in this stub, because nobody else is in the session; the real service
        /// raises it when another participant sends a message.
        /// </summary>
        public event Action<string> MessageReceived;

        internal bool IsStarted { get; private set; }

        public VonagePublisherVideoType PublisherVideoType
        {
            get => publisherVideoType;
            set
            {
                publisherVideoType = value;
                Phone.Tell("[video] publishing " + value);
            }
        }

        /// <summary>Starts the session when the key, session id and token are all set.</summary>
        public bool TryStartSession()
        {
            // Starting only sets IsStarted and tells the phone; unlike the real service, nothing
            // connects to Vonage, so no video or stream ids ever arrive.
            if (string.IsNullOrEmpty(ApiKey) || string.IsNullOrEmpty(SessionId) || string.IsNullOrEmpty(UserToken)) return false;
            IsStarted = true;
            Phone.Tell("[video] session " + SessionId + " started, publishing " + PublisherVideoType);
            return true;
        }

        public void EndSession()
        {
            if (!IsStarted) return;
            IsStarted = false;
            StreamIdCollection.Clear();
            Phone.Tell("[video] session " + SessionId + " ended");
        }

        public void CycleCamera()
        {
            frontCamera = !frontCamera;
            Phone.Tell("[video] " + (frontCamera ? "front" : "back") + " camera");
        }

        public bool TrySendMessage(string message)
        {
            if (!IsStarted) return false;
            Phone.Tell("[video] message sent: " + message);
            return true;
        }
    }

    /// <summary>Where the phone's own camera picture would be.</summary>
    public class VonagePublisherView : ContentView
    {
        public VonagePublisherView()
        {
            Content = new Label { Text = "[your camera]" };
        }
    }

    /// <summary>Where another person's video would be.</summary>
    public class VonageSubscriberView : ContentView
    {
        public static readonly BindableProperty StreamIdProperty =
            BindableProperty.Create(nameof(StreamId), typeof(string), typeof(VonageSubscriberView), null);

        public VonageSubscriberView()
        {
            Content = new Label { Text = "[remote video]" };
        }

        public string StreamId
        {
            get => (string)GetValue(StreamIdProperty);
            set => SetValue(StreamIdProperty, value);
        }

        public bool IsVideoViewRunning => CrossVonage.Current.IsStarted;
    }
}
