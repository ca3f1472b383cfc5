/*
 * Shows Windows Forms message boxes on the thread that owns a given window or WPF object. The
 * BaseForm overloads marshal through Control.Invoke and show nothing once the form reports it is
 * closing. The WPF overloads marshal through the object's Dispatcher. Both kinds of Invoke are
 * synchronous, so each call blocks until the user dismisses the box.
 */
using BrateLin.Forms;
using System;
using System.Windows.Forms;
using System.Windows.Threading;

namespace BrateLin.Managers
{
    public static class MessageBoxManager
    {
        public static void ShowMessageBox(BaseForm window, string bodyText, string headMessage, MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon)
        {
            // Returns early so that no box is raised for a form that is shutting down, because
            // Invoke needs a live window handle.
            if (window.IsFormClosing)
            {
                return;
            }

            // Runs on the form's UI thread and passes the form as owner, which makes the box modal
            // to it.
            window.Invoke(new Action(() => MessageBox.Show(window, bodyText, headMessage, messageBoxButtons, messageBoxIcon)));
        }

        public static void ShowMessageBox(BaseForm window, string bodyText, string headMessage, MessageBoxButtons messageBoxButtons)
        {
            if (window.IsFormClosing)
            {
                return;
            }

            window.Invoke(new Action(() => MessageBox.Show(window, bodyText, headMessage, messageBoxButtons)));

        }

        public static void ShowMessageBox(BaseForm window, string bodyText, string headMessage)
        {
            if (window.IsFormClosing)
            {
                return;
            }

            window.Invoke(new Action(() => MessageBox.Show(window, bodyText, headMessage)));
        }

        public static void ShowMessageBoxWPF(DispatcherObject dispatcherObject, string bodyText, string headMessage)
        {
            // The as cast gives null when the object is not an IWin32Window, and the box is then
            // shown without an owner.
            dispatcherObject.Dispatcher.Invoke(new Action(() => MessageBox.Show(dispatcherObject as IWin32Window, bodyText, headMessage)));

        }

        public static void ShowMessageBoxWPF(DispatcherObject dispatcherObject, string bodyText, string headMessage, MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon)
        {
            // A null Dispatcher means there is no thread to marshal to, so nothing is shown.
            if (dispatcherObject.Dispatcher == null)
            {
                return;
            }

            dispatcherObject.Dispatcher.Invoke(new Action(() => MessageBox.Show(dispatcherObject as IWin32Window, bodyText, headMessage, messageBoxButtons, messageBoxIcon)));

        }

        public static void ShowMessageBoxWPF(DispatcherObject dispatcherObject, string bodyText, string headMessage, MessageBoxButtons messageBoxButtons)
        {
            if (dispatcherObject.Dispatcher == null)
            {
                return;
            }

            dispatcherObject.Dispatcher.Invoke(new Action(() => MessageBox.Show(dispatcherObject as IWin32Window, bodyText, headMessage, messageBoxButtons)));

        }
    }
}
