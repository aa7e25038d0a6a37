// Replacement of Eto for this project: stands in for the Eto.Forms dialogs, message boxes and file dialogs,
// handing on to Windows Forms (Form.ShowDialog, MessageBox, Open/SaveFileDialog).
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Eto.Drawing;
using SD = System.Drawing;
using SWF = System.Windows.Forms;

namespace Eto.Forms
{
    public enum DialogDisplayMode { Navigation }

    public enum DialogResult { None, Ok, Cancel, Yes, No }

    public enum MessageBoxButtons { YesNo }

    public enum MessageBoxType { Information, Warning, Error, Question }

    public enum MessageBoxDefaultButton { Default }

    /// <summary>A modal window (a Windows Forms Form).</summary>
    public abstract class Dialog : Panel
    {
        private bool _sized;

        internal Dialog() : base(new SWF.Form { ShowInTaskbar = false, MinimizeBox = false }) => Form.Load += (s, e) => Arrange();

        private SWF.Form Form => (SWF.Form)Native;

        public string Title
        {
            get => Form.Text;
            set => Form.Text = value;
        }

        public bool Resizable
        {
            get => Form.FormBorderStyle == SWF.FormBorderStyle.Sizable;
            set
            {
                Form.FormBorderStyle = value ? SWF.FormBorderStyle.Sizable : SWF.FormBorderStyle.FixedDialog;
                Form.MaximizeBox = value;
            }
        }

        public bool Topmost
        {
            get => Form.TopMost;
            set => Form.TopMost = value;
        }

        /// <summary>Accepted; the dialog is always a window of its own.</summary>
        public DialogDisplayMode DisplayMode { get; set; }

        public Size ClientSize
        {
            get => new Size(Form.ClientSize.Width, Form.ClientSize.Height);
            set
            {
                Form.ClientSize = new SD.Size(value.Width, value.Height);
                _sized = true;
            }
        }

        public Size MinimumSize
        {
            get => new Size(Form.MinimumSize.Width, Form.MinimumSize.Height);
            set => Form.MinimumSize = new SD.Size(value.Width, value.Height);
        }

        internal void Run(Control owner)
        {
            if (!_sized)
            {
                var natural = Spec().Measure();
                Form.ClientSize = new SD.Size(FixedWidth >= 0 ? FixedWidth - Form.Width + Form.ClientSize.Width : natural.Width, natural.Height);
            }
            var ownerForm = owner?.Native.FindForm();
            Form.StartPosition = ownerForm != null ? SWF.FormStartPosition.CenterParent : SWF.FormStartPosition.CenterScreen;
            Form.ShowDialog(ownerForm);
        }

        internal void CloseForm()
        {
            if (Form.Visible) Form.Close();
        }
    }

    public class Dialog<T> : Dialog
    {
        private T _result;

        /// <summary>Ends ShowModal, which then returns the result.</summary>
        public void Close(T result)
        {
            _result = result;
            CloseForm();
        }

        /// <summary>Shows the dialog and waits; gives the result passed to Close, default(T) when closed otherwise.</summary>
        public T ShowModal(Control owner = null)
        {
            _result = default;
            Run(owner);
            return _result;
        }
    }

    public class Screen
    {
        private Screen() { }

        public static Screen PrimaryScreen => new Screen();

        public RectangleF WorkingArea
        {
            get
            {
                var area = SWF.Screen.PrimaryScreen.WorkingArea;
                return new RectangleF(area.X, area.Y, area.Width, area.Height);
            }
        }
    }

    public static class MessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxType type) => Show(null, text, caption, null, type);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxType type) => Show(null, text, caption, buttons, type);

        public static DialogResult Show(Control parent, string text, MessageBoxType type) => Show(parent, text, "", null, type);

        public static DialogResult Show(Control parent, string text, string caption, MessageBoxType type) => Show(parent, text, caption, null, type);

        public static DialogResult Show(Control parent, string text, string caption, MessageBoxButtons buttons, MessageBoxType type,
            MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Default) => Show(parent, text, caption, (MessageBoxButtons?)buttons, type);

        private static DialogResult Show(Control parent, string text, string caption, MessageBoxButtons? buttons, MessageBoxType type)
        {
            var icon = type == MessageBoxType.Error ? SWF.MessageBoxIcon.Error
                : type == MessageBoxType.Warning ? SWF.MessageBoxIcon.Warning
                : type == MessageBoxType.Question ? SWF.MessageBoxIcon.Question : SWF.MessageBoxIcon.Information;
            var owner = parent?.Native.FindForm();
            return Result(SWF.MessageBox.Show(owner, text, caption ?? "", buttons == null ? SWF.MessageBoxButtons.OK : SWF.MessageBoxButtons.YesNo, icon));
        }

        internal static DialogResult Result(SWF.DialogResult result)
            => result == SWF.DialogResult.Yes ? DialogResult.Yes : result == SWF.DialogResult.No ? DialogResult.No
            : result == SWF.DialogResult.OK ? DialogResult.Ok : result == SWF.DialogResult.Cancel ? DialogResult.Cancel : DialogResult.None;
    }

    public class FileFilter
    {
        internal readonly string Name;
        internal readonly string[] Extensions;

        public FileFilter(string name, params string[] extensions)
        {
            Name = name;
            Extensions = extensions;
        }

        internal string Pattern => Name + "|" + string.Join(";", Extensions.Select(extension => extension.StartsWith("*") ? extension : extension.StartsWith(".") ? "*" + extension : "*." + extension));
    }

    public class FileDialogFilter : FileFilter
    {
        public FileDialogFilter(string name, params string[] extensions) : base(name, extensions) { }
    }

    public abstract class FileDialog : Widget
    {
        internal FileDialog(SWF.FileDialog dialog) : base(dialog) { }

        private SWF.FileDialog Native => (SWF.FileDialog)ControlObject;

        public string Title
        {
            get => Native.Title;
            set => Native.Title = value;
        }

        public string FileName
        {
            get => Native.FileName;
            set => Native.FileName = value;
        }

        public Collection<FileFilter> Filters { get; } = new Collection<FileFilter>();

        public DialogResult ShowDialog(Control parent)
        {
            Native.Filter = string.Join("|", Filters.Select(filter => filter.Pattern));
            return MessageBox.Result(Native.ShowDialog(parent?.Native.FindForm()));
        }
    }

    public class OpenFileDialog : FileDialog
    {
        public OpenFileDialog() : base(new SWF.OpenFileDialog()) { }
    }

    public class SaveFileDialog : FileDialog
    {
        public SaveFileDialog() : base(new SWF.SaveFileDialog()) { }
    }
}
