// Stand-in for Xamarin.Forms.Platform.Android: answers the pages' alerts, action sheets and prompts as the platform does.
using System.Collections.Generic;
using System.Linq;
using Android.Headless;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Page.DisplayAlert / DisplayActionSheet / DisplayPromptAsync send a MessagingCenter message that the
    /// platform answers with a dialog. Headless, the dialog is printed and then answered after the current
    /// message: with the answer a test set beforehand, or as the user's "cancel" (false / the cancel button / null).
    /// </summary>
    public static class HeadlessDialogs
    {
        static readonly object subscriber = new object();

        internal static void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, arguments) =>
            {
                var answer = HeadlessHost.TakeAlertAnswer();
                var result = answer ?? false;
                var record = new DialogRecord("ALERT", arguments.Title, arguments.Message,
                    new[] { arguments.Accept, arguments.Cancel }.Where(b => b != null).ToArray(),
                    result ? arguments.Accept : arguments.Cancel);
                HeadlessHost.RecordDialog(record);
                HeadlessHost.Queue.Post(() => arguments.SetResult(result));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, arguments) =>
            {
                var result = HeadlessHost.TakeActionSheetAnswer(out var answer) ? answer : arguments.Cancel;
                var buttons = new List<string>();
                if (arguments.Destruction != null)
                {
                    buttons.Add(arguments.Destruction);
                }
                if (arguments.Buttons != null)
                {
                    buttons.AddRange(arguments.Buttons);
                }
                if (arguments.Cancel != null)
                {
                    buttons.Add(arguments.Cancel);
                }
                HeadlessHost.RecordDialog(new DialogRecord("ACTIONSHEET", arguments.Title, null, buttons.ToArray(), result));
                HeadlessHost.Queue.Post(() => arguments.SetResult(result));
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, arguments) =>
            {
                var result = HeadlessHost.TakePromptAnswer(out var answer) ? answer : null;
                HeadlessHost.RecordDialog(new DialogRecord("PROMPT", arguments.Title, arguments.Message,
                    new[] { arguments.Accept, arguments.Cancel }.Where(b => b != null).ToArray(), result));
                HeadlessHost.Queue.Post(() => arguments.SetResult(result));
            });
        }
    }

    /// <summary>One dialog the app showed, and the answer it got.</summary>
    public sealed class DialogRecord
    {
        public DialogRecord(string kind, string title, string message, string[] buttons, string answer)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons;
            Answer = answer;
        }

        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public string[] Buttons { get; }

        /// <summary>The button chosen (null: dismissed / no text).</summary>
        public string Answer { get; }

        public override string ToString()
        {
            return Kind + ": " + Title + (Message != null ? " | " + Message : "") + " [" + string.Join(", ", Buttons) + "] -> " + (Answer ?? "(none)");
        }
    }
}
