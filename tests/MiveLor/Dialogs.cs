using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace MiveLor.Tests.Client
{
    /// <summary>
    /// Drives the client's modal dialogs: Xvfb has no window manager to activate them, and a
    /// message box waits for somebody to answer it.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 50 };
        private readonly Queue<Func<Form, DialogResult?>> answers = new Queue<Func<Form, DialogResult?>>();
        private readonly HashSet<Form> answered = new HashSet<Form>();

        /// <summary>The texts of the message boxes answered so far.</summary>
        public List<string> Messages { get; } = new List<string>();

        public Dialogs()
        {
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible && !answered.Contains(x) && !(x is CloudSettingForm));
                if (form == null || answers.Count == 0)
                {
                    return;
                }
                answered.Add(form);
                var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
                if (text != null)
                {
                    Messages.Add((string)text);
                }
                var result = answers.Dequeue()(form);
                if (result != null)
                {
                    form.DialogResult = result.Value;
                }
            };
            timer.Start();
        }

        /// <summary>Answers the next dialog that opens: act on it, then close it with the result
        /// (null: the action closes it).</summary>
        public Dialogs Then(Func<Form, DialogResult?> answer)
        {
            answers.Enqueue(answer);
            return this;
        }

        public Dialogs Then(DialogResult result) => Then(form => result);

        /// <summary>Shows the dialog as the program does, runs script once it is shown and
        /// activated, and closes it if the script left it open.</summary>
        public static DialogResult Run(Form form, Action script)
        {
            Exception failure = null;
            form.Shown += (s, e) => form.BeginInvoke(new Action(() =>
            {
                try
                {
                    Activate(form);
                    script();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                if (form.Visible && form.DialogResult == DialogResult.None)
                {
                    form.DialogResult = DialogResult.Abort;
                }
            }));
            var result = form.ShowDialog();
            if (failure != null)
            {
                throw new Exception("The dialog's script failed", failure);
            }
            return result;
        }

        /// <summary>What a window manager does when the dialog gets the focus.</summary>
        public static void Activate(Form form)
        {
            typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
        }

        /// <summary>The account control that the form shows now.</summary>
        public static AccountSettingControlBase Current(Form form)
        {
            return form.Controls.Find("panel1", true).Single().Controls.OfType<AccountSettingControlBase>().Single(x => x.Visible);
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        public static void Click(Control root, string name) => Find<Button>(root, name).PerformClick();

        public static void Check(Control root, string name) => Find<RadioButton>(root, name).Checked = true;

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
