// Stands in for the Android platform: AlertDialog and its Builder, shown over the top screen until a button or Back closes it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Android.App
{
    public class AlertDialog : Java.Lang.Object
    {
        internal readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(string, int, EventHandler<DialogClickEventArgs>)>();
        internal Context Context;
        internal string Title;
        internal string Message;
        internal View View;
        internal bool Cancelable = true;
        internal View Focused;

        public View FindViewById(int id)
        {
            return View?.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public void Show()
        {
            Host.Run(() => Host.Dialogs.Add(this));
        }

        public void Dismiss()
        {
            Host.Run(() => Host.Dialogs.Remove(this));
        }

        // As Android does: the button's handler gets the dialog, then the dialog closes.
        internal bool Press(string text)
        {
            var button = Buttons.FirstOrDefault(b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase));
            if (button.Text == null)
                throw new ArgumentException("the dialog has no button " + text);
            button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
            Dismiss();
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
                dialog.Context = context;
            }

            public Builder SetTitle(string title)
            {
                dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetView(View view)
            {
                dialog.View = view;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                dialog.Cancelable = cancelable;
                return this;
            }

            public Builder SetIconAttribute(int attrId)
            {
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(text, -1, handler);
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(text, -2, handler);
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(text, -3, handler);
            }

            Builder SetButton(string text, int which, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons.RemoveAll(b => b.Which == which);
                dialog.Buttons.Add((text, which, handler));
                dialog.Buttons.Sort((a, b) => b.Which.CompareTo(a.Which));
                return this;
            }

            // Each call makes a new dialog with what was set so far, as Android's Builder does.
            public AlertDialog Create()
            {
                var made = new AlertDialog { Context = dialog.Context, Title = dialog.Title, Message = dialog.Message, View = dialog.View, Cancelable = dialog.Cancelable };
                made.Buttons.AddRange(dialog.Buttons);
                return made;
            }

            public AlertDialog Show()
            {
                AlertDialog shown = Create();
                shown.Show();
                return shown;
            }
        }
    }
}
