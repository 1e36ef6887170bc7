// Stand-in for Acr.UserDialogs (not served): loading lines and alerts go out through Xamarin.Essentials.Platform.Tell; questions wait for the person's answer through Platform.Ask.
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Acr.UserDialogs
{
    public enum MaskType { Black }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        string loading;

        /// <summary>The loading line shown now, or null (read by the phone stand-in).</summary>
        public string LoadingText => loading;

        public void ShowLoading(string title, MaskType? maskType = null)
        {
            loading = title;
            Platform.Tell("[loading] " + title);
        }

        public void Loading()
        {
            ShowLoading("Loading");
        }

        public void HideLoading()
        {
            if (loading == null)
                return;
            loading = null;
            Platform.Tell("[loading done]");
        }

        public void Alert(string message, string title = null)
        {
            Platform.Tell("[alert] " + Heading(title) + message);
        }

        /// <summary>Prompt "alert: [title: ]message [OK]"; any answer dismisses it.</summary>
        public async Task<bool> AlertAsync(string message, string title = null)
        {
            await Platform.Ask("alert: " + Heading(title) + message + " [OK]");
            return true;
        }

        /// <summary>Prompt "confirm: [title: ]message [Yes/No]"; true when the answer is the OK text or "y".</summary>
        public async Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            var answer = (await Platform.Ask("confirm: " + Heading(config.Title) + config.Message
                + " [" + config.OkText + "/" + config.CancelText + "]") ?? "").Trim();
            return answer.Equals(config.OkText, StringComparison.OrdinalIgnoreCase)
                || answer.Equals("y", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Prompt "choose: title [button/.../cancel]"; answered by a button's text or its number, else cancel.</summary>
        public async Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken cancelToken, params string[] buttons)
        {
            var options = new System.Collections.Generic.List<string>(buttons);
            if (destructive != null)
                options.Add(destructive);
            var answer = (await Platform.Ask("choose: " + title + " [" + string.Join("/", options) + "/" + cancel + "]") ?? "").Trim();
            if (int.TryParse(answer, out var number) && number >= 1 && number <= options.Count)
                return options[number - 1];
            return options.Find(o => o.Equals(answer, StringComparison.OrdinalIgnoreCase)) ?? cancel;
        }

        static string Heading(string title)
        {
            return string.IsNullOrEmpty(title) ? "" : title + ": ";
        }
    }

    public class ConfirmConfig
    {
        internal string Title { get; set; }
        internal string Message { get; set; }
        internal string OkText { get; set; } = "Ok";
        internal string CancelText { get; set; } = "Cancel";

        public ConfirmConfig UseYesNo()
        {
            OkText = "Yes";
            CancelText = "No";
            return this;
        }

        public ConfirmConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ConfirmConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }
    }
}
