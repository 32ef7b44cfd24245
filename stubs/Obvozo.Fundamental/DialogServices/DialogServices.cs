// Stand-in for Obvozo.Fundamental (no registry serves it): message box and file dialogs behind
// services, shown on the application's dispatcher.
using Microsoft.Win32;
using Obvozo.Fundamental.Io;
using System.Windows;

namespace Obvozo.Fundamental.DialogServices
{
    public enum MessageBoxButtons { Ok, CloseAndCancel, YesNo }

    public enum MessageBoxImages { Information, Question, Warning, Error }

    public enum MessageBoxResults { None, Ok, Cancel, Yes, No }

    public class DialogServiceProvider
    {
        public MessageBoxService MessageBoxService { get; } = new();
        public OpenFileDialogService OpenFileDialogService { get; } = new();
        public SaveFileDialogService SaveFileDialogService { get; } = new();
        public OpenFolderDialogService OpenFolderDialogService { get; } = new();
    }

    public class MessageBoxService
    {
        /// <summary>
        /// Shows at once when called on the UI thread, so a caller may block on the result there;
        /// from another thread the box is shown on the UI thread.
        /// </summary>
        public Task<MessageBoxResults> ShowAsync(string text, string caption, MessageBoxButtons buttons, MessageBoxImages image)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                return Task.FromResult(Show(text, caption, buttons, image));
            }

            return dispatcher.InvokeAsync(() => Show(text, caption, buttons, image)).Task;
        }

        private static MessageBoxResults Show(string text, string caption, MessageBoxButtons buttons, MessageBoxImages image)
        {
            var result = MessageBox.Show(
                text,
                caption,
                buttons == MessageBoxButtons.YesNo ? MessageBoxButton.YesNo : MessageBoxButton.OK,
                image switch
                {
                    MessageBoxImages.Question => MessageBoxImage.Question,
                    MessageBoxImages.Warning => MessageBoxImage.Warning,
                    MessageBoxImages.Error => MessageBoxImage.Error,
                    _ => MessageBoxImage.Information
                });

            return result switch
            {
                MessageBoxResult.Yes => MessageBoxResults.Yes,
                MessageBoxResult.No => MessageBoxResults.No,
                MessageBoxResult.OK => MessageBoxResults.Ok,
                MessageBoxResult.Cancel => MessageBoxResults.Cancel,
                _ => MessageBoxResults.None
            };
        }
    }

    public class OpenFileDialogService
    {
        public string FilePath { get; private set; }

        public bool Show()
        {
            var dialog = new OpenFileDialog();
            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            FilePath = dialog.FileName;
            return true;
        }
    }

    public class SaveFileDialogService
    {
        public string FilePath { get; private set; }

        public bool Show(string title, string fileName, string initialDirectory, IEnumerable<FileExtension> fileExtensions)
        {
            var dialog = new SaveFileDialog
            {
                Title = title,
                FileName = fileName,
                InitialDirectory = initialDirectory ?? "",
                Filter = string.Join("|", fileExtensions.Select(e => $"{e.Description}|*.{e.Extension}"))
            };
            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            FilePath = dialog.FileName;
            return true;
        }
    }

    public class OpenFolderDialogService
    {
        public string FolderPath { get; private set; }

        public bool Show(string title, string initialFolder)
        {
            var dialog = new OpenFolderDialog { Title = title, InitialDirectory = initialFolder ?? "" };
            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            FolderPath = dialog.FolderName;
            return true;
        }
    }
}
