// Stand-in for Silverlight's MessageBox on the phone: prints the box; the user's answer is the next one
// the host typed into MessageBox.Answers (OK when there is none).
using System;
using System.Collections.Generic;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    public static class MessageBox
    {
        /// <summary>Host and test hook: the user's answers to the boxes shown, used in order.</summary>
        public static readonly Queue<MessageBoxResult> Answers = new Queue<MessageBoxResult>();

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            MessageBoxResult answer;
            lock (Answers)
            {
                answer = Answers.Count > 0 ? Answers.Dequeue() : MessageBoxResult.OK;
            }
            Console.WriteLine("[MessageBox] " + (string.IsNullOrEmpty(caption) ? "" : caption + ": ") + messageBoxText
                + (button == MessageBoxButton.OKCancel ? " [OK] [Cancel]" : " [OK]") + " -> " + answer);
            return answer;
        }
    }
}
