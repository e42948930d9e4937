/*
 * Runs a batch export of the user-selected files on a background task and exposes its progress to
 * a bound view. The constructor stores the files, settings and cancellation token, fixes
 * TotalCount, then starts ExecuteExport straight away. ExecuteExport runs ExportOrReplaceFile
 * through Task.Run, then marks completion, shows a message box and resets the main window footer.
 * Each file goes through ExportService.ConvertToPdf with its loop index, and the success, failure
 * and progress values are raised through PropertyChanged after every file. When
 * AppInfo.IsActivated is false, at most five files are processed.
 */
using TorroTia.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace TorroTia.ViewModels
{
    /// <summary>
    /// 内容导出进度界面ViewModel
    /// </summary>
    public class ExportProgressControlViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<ExportItem> exportList;

        /// <summary>
        /// Iterated in order, so list order decides the processing order and the index passed to
        /// ConvertToPdf.
        /// </summary>
        private readonly List<FileEntry> selectedFiles;

        private readonly OutputSettingsControlViewModel settings;

        /// <summary>
        /// Checked once before each file, so a cancel request stops the loop before the next file
        /// but does not interrupt a ConvertToPdf call that is already running.
        /// </summary>
        private readonly CancellationToken cancellationToken;

        /// <summary>
        /// 文档导出实时日志集合
        /// </summary>
        public ObservableCollection<ExportItem> ExportList
        {
            get { return exportList; }
            // The setter raises no PropertyChanged, so a bound view only sees a replaced
            // collection if the view binds after the assignment.
            set
            {
                exportList = value;
            }
        }

        private readonly IMessageBoxService _messageBoxService;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="files">用户选择的文件</param>
        /// <param name="settings">导出设置</param>
        /// <param name="token">取消任务令牌</param>
        public ExportProgressControlViewModel(List<FileEntry> files, OutputSettingsControlViewModel settings, CancellationToken token, IMessageBoxService messageBoxService)
        {
            // Created before ExecuteExport starts, so the background loop always has a collection
            // to add to.
            ExportList = new ObservableCollection<ExportItem>();
            _messageBoxService = messageBoxService;
            selectedFiles = files;
            this.settings = settings;
            cancellationToken = token;
            // TotalCount is the denominator for ProgressValue and matches the loop's cap. For
            // example, 12 files without activation give 5, so progress reaches 100 after the fifth
            // file.
            if (!AppInfo.IsActivated)
            {
                if (files.Count < 5)
                {
                    TotalCount = files.Count;
                }
                else
                {
                    TotalCount = 5;
                }
            }
            else if (AppInfo.IsActivated)
            {
                TotalCount = files.Count;
            }
            // Called without awaiting, so the constructor returns once the background task is
            // queued and the view model can be bound while the work runs.
            ExecuteExport();
        }

        #region ///属性

        private string progressText;
        /// <summary>
        /// 进度条文本
        /// </summary>
        public string ProgressText
        {
            get { return progressText; }
            set
            {
                progressText = value;
                OnPropertyChanged("ProgressText");
            }
        }

        private int totalCount;
        /// <summary>
        /// 需要操作的文档总数
        /// </summary>
        public int TotalCount
        {
            get { return totalCount; }
            set
            {
                // Raises no notification; the value is fixed in the constructor before the export
                // begins.
                totalCount = value;
            }
        }

        private int successCount;
        /// <summary>
        /// 已成功操作的文档数量
        /// </summary>
        public int SuccessCount
        {
            get { return successCount; }
            set
            {
                successCount = value;
                OnPropertyChanged("SuccessCount");
            }
        }

        private int failedCount;
        /// <summary>
        /// 操作失败的文档数量
        /// </summary>
        public int FailedCount
        {
            get { return failedCount; }
            set
            {
                failedCount = value;
                OnPropertyChanged("FailedCount");
            }
        }

        private double progressValue;
        /// <summary>
        /// 进度条当前值
        /// </summary>
        public double ProgressValue
        {
            get { return progressValue; }
            set
            {
                progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        private bool isExportCompleted;
        /// <summary>
        /// 内容导出是否已完成
        /// </summary>
        public bool IsExportCompleted
        {
            get { return isExportCompleted; }
            set
            {
                isExportCompleted = value;
                OnPropertyChanged("IsExportCompleted");
            }
        }

        private readonly CancellationToken cancellation;

        /// <summary>
        /// 取消任务接口
        /// </summary>
        public CancellationToken Cancellation
        {
            get
            {
                return cancellation;
            }
        }
        #endregion

        /// <summary>
        /// 执行文档导出任务
        /// </summary>
        private async void ExecuteExport()
        {
            // Keeps the loop off the UI thread. The lines after the await resume on the captured
            // context, which is the dispatcher when the constructor runs on the UI thread.
            await Task.Run(() => ExportOrReplaceFile());
            // Reached whether the loop finished, hit the cap or was cancelled, so the completion
            // text and message box appear in all three cases.
            IsExportCompleted = true;
            ProgressText = "文档导出已完成";
            _messageBoxService.Show("提示", "文档导出任务已完成!", MessageBoxButtons.Ok);
            MainWindowViewModel.Instance.FooterInfoText = "就绪";
        }

        /// <summary>
        /// 文档导出或替换任务方法
        /// </summary>
        private void ExportOrReplaceFile()
        {
            // i is both the attempt counter for the licence cap and the index handed to
            // ConvertToPdf.
            int i = 0;
            MainWindowViewModel.Instance.FooterInfoText = "正在导出文档,请勿关闭程序...";
            foreach (var entry in selectedFiles)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                // Checked before any item is created, so when i equals 5 the sixth file gets no
                // log entry at all.
                if (!AppInfo.IsActivated && i == 5)
                {
                    break;
                }
                var exportItem = new ExportItem()
                {
                    SourcePath = entry.FilePath,
                    Status = "正在进行转换..."
                };
                // Invoke blocks the worker until the UI thread has added the item, so the
                // ObservableCollection change events are raised on the dispatcher thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ExportList.Add(exportItem);
                    exportItem.Status = "正在处理...";
                });
                try
                {
                    // Set before the conversion, so the text names the current file even if that
                    // file then fails.
                    ProgressText = $"已导出 {entry.FileName}";
                    // 调用替换方法
                    ExportService.ConvertToPdf(entry, settings, i);
                    exportItem.Status = "处理成功";
                    SuccessCount = SuccessCount + 1;
                }
                catch
                {
                    // Any exception from ConvertToPdf counts as a failure, and the loop continues
                    // with the next file.
                    exportItem.Status = "内容替换失败!";
                    FailedCount = FailedCount + 1;
                }
                i++;
                // i is incremented first, so after file 3 of 4 the value is 3 / 4 * 100 = 75. The
                // double cast stops integer division from truncating the fraction to 0.
                ProgressValue = (double)i / TotalCount * 100;
            }

        }

        #region ///INotifyPropertyChanged接口实现
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string n)
        {
            // The null-conditional call skips raising the event when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
        }

        #endregion
    }
}
