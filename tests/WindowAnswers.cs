using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Answers the windows that a run opens, in the order they open. An answer names, joined by '+', the
    /// check boxes to toggle and then the button to click, by their text. A window that no answer fits
    /// is closed. Seen records each answered window by its label texts, or by its title when it has none.
    /// </summary>
    internal sealed class WindowAnswers : IDisposable
    {
        public readonly List<string> Seen = new List<string>();
        private readonly Queue<string> answers;
        private readonly HashSet<Form> answered = new HashSet<Form>();
        private readonly Timer timer = new Timer();

        public WindowAnswers(params string[] answers)
        {
            this.answers = new Queue<string>(answers);
            this.timer.Interval = 100;
            this.timer.Tick += (sender, e) => this.Answer();
            this.timer.Start();
        }

        private void Answer()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                List<Control> controls = form.Controls.Cast<Control>().ToList();
                if (!form.Visible || !controls.Any(control => control is Button) || !this.answered.Add(form))
                {
                    continue;
                }

                string labels = string.Join(" ", controls.OfType<Label>().Select(label => label.Text));
                this.Seen.Add(labels.Length > 0 ? labels : form.Text);
                foreach (string text in (this.answers.Count > 0 ? this.answers.Dequeue() : "").Split('+'))
                {
                    Control control = controls.FirstOrDefault(c => c.Text == text);
                    if (control is CheckBox)
                    {
                        ((CheckBox)control).Checked = !((CheckBox)control).Checked;
                    }
                    else if (control is Button)
                    {
                        ((Button)control).PerformClick();
                    }
                    else
                    {
                        form.Close();
                    }
                }
            }
        }

        public void Dispose()
        {
            this.timer.Dispose();
        }
    }
}
