/*
 * Progress state for the shell's progress display: a message, a percentage and a visibility,
 * carried to the shell by StatusChangedMessage. The public constructor always gives a visible
 * status; a hidden one comes only from GetHidden.
 */
using Caliburn.Micro;
using System.Windows;

namespace QualeMex.ViewModels
{
    public class StatusChangedMessage
    {
        public Status Status { get; internal set; }

        public StatusChangedMessage(Status status)
        {
            Status = status;
        }
    }

    public class Status : PropertyChangedBase
    {
        private Visibility m_visibility;

        private Status(string message, int percentage, Visibility visibility)
        {
            Message = message;
            Percentage = percentage;
            Visibility = visibility;
        }

        public Status(string message, int percentage) : this(message, percentage, Visibility.Visible)
        {

        }

        /// <summary>
        /// Unlike Visibility, Percentage and Message raise no change notification, so progress is
        /// updated by publishing a new Status.
        /// </summary>
        public int Percentage { get; set; }

        public Visibility Visibility
        {
            get => m_visibility;
            set
            {
                m_visibility = value;
                NotifyOfPropertyChange();
            }
        }

        public string Message { get; set; }

        public static Status GetHidden() => new Status(string.Empty, 0, Visibility.Collapsed);
    }
}
