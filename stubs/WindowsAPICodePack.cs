// Replacement for the Windows API Code Pack (file dialogs, task dialogs, taskbar progress), which
// NuGet does not serve here. It holds only the members that the program calls and does their work
// with WPF's own classes: Microsoft.Win32's file dialogs, System.Windows.MessageBox and the main
// window's TaskbarItemInfo.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Shell;

namespace Microsoft.WindowsAPICodePack.Shell
{
}

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
}

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None, Ok, Cancel }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            ExtensionList = extensionList;
        }

        public string DisplayName { get; private set; }
        public string ExtensionList { get; private set; }
    }

    public abstract class CommonFileDialog
    {
        public string Title { get; set; }
        public string FileName { get; private set; }
        public Collection<CommonFileDialogFilter> Filters { get; private set; }

        protected CommonFileDialog()
        {
            Filters = new Collection<CommonFileDialogFilter>();
        }

        protected abstract Microsoft.Win32.FileDialog CreateDialog();

        /// <summary>
        /// Ok when a file was chosen; FileName then holds it.
        /// </summary>
        public CommonFileDialogResult ShowDialog()
        {
            Microsoft.Win32.FileDialog dialog = CreateDialog();
            dialog.Title = Title;
            dialog.Filter = string.Join("|", Filters.Select(f => f.DisplayName + " (" + f.ExtensionList + ")|" + f.ExtensionList));
            if (dialog.ShowDialog() != true)
                return CommonFileDialogResult.Cancel;
            FileName = dialog.FileName;
            return CommonFileDialogResult.Ok;
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool EnsureFileExists { get; set; }

        protected override Microsoft.Win32.FileDialog CreateDialog()
        {
            return new Microsoft.Win32.OpenFileDialog { CheckFileExists = EnsureFileExists };
        }
    }

    public class CommonSaveFileDialog : CommonFileDialog
    {
        protected override Microsoft.Win32.FileDialog CreateDialog()
        {
            return new Microsoft.Win32.SaveFileDialog();
        }
    }

    public enum TaskDialogStandardIcon
    {
        None = (int)MessageBoxImage.None,
        Error = (int)MessageBoxImage.Error,
        Warning = (int)MessageBoxImage.Warning,
        Information = (int)MessageBoxImage.Information,
    }

    /// <summary>
    /// Each of these is a single button; the message box shows it as OK.
    /// </summary>
    public enum TaskDialogStandardButtons { None, Ok, Close }

    public class TaskDialog
    {
        public string Caption { get; set; }
        public string InstructionText { get; set; }
        public string Text { get; set; }
        public string DetailsExpandedText { get; set; }
        public string DetailsExpandedLabel { get; set; }
        public bool DetailsExpanded { get; set; }
        public bool HyperlinksEnabled { get; set; }
        public TaskDialogStandardIcon Icon { get; set; }
        public TaskDialogStandardButtons StandardButtons { get; set; }
        public IntPtr OwnerWindowHandle { get; set; }

        /// <summary>
        /// A message box of the instruction, the text and the details, in front of the owner window.
        /// </summary>
        public void Show()
        {
            string message = InstructionText + "\n\n" + Text;
            if (!string.IsNullOrEmpty(DetailsExpandedText))
                message += "\n\n" + (DetailsExpandedLabel ?? "Details:") + "\n" + DetailsExpandedText;

            HwndSource source = OwnerWindowHandle == IntPtr.Zero ? null : HwndSource.FromHwnd(OwnerWindowHandle);
            Window owner = source == null ? null : source.RootVisual as Window;
            if (owner != null)
                MessageBox.Show(owner, message, Caption, MessageBoxButton.OK, (MessageBoxImage)Icon);
            else
                MessageBox.Show(message, Caption, MessageBoxButton.OK, (MessageBoxImage)Icon);
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public enum TaskbarProgressBarState { NoProgress }

    /// <summary>
    /// Shows progress on the taskbar button of the application's main window.
    /// </summary>
    public class TaskbarManager
    {
        static readonly TaskbarManager instance = new TaskbarManager();

        public static bool IsPlatformSupported
        {
            get { return Application.Current != null && Application.Current.MainWindow != null; }
        }

        public static TaskbarManager Instance
        {
            get { return instance; }
        }

        static TaskbarItemInfo taskbarItem()
        {
            Window window = Application.Current.MainWindow;
            if (window.TaskbarItemInfo == null)
                window.TaskbarItemInfo = new TaskbarItemInfo();
            return window.TaskbarItemInfo;
        }

        public void SetProgressValue(int currentValue, int maximumValue)
        {
            TaskbarItemInfo item = taskbarItem();
            item.ProgressState = TaskbarItemProgressState.Normal;
            item.ProgressValue = (double)currentValue / maximumValue;
        }

        public void SetProgressState(TaskbarProgressBarState state)
        {
            taskbarItem().ProgressState = TaskbarItemProgressState.None;
        }
    }
}
