/*
 * Fetches an image over HTTP, decodes it on the UI dispatcher and shows it in the inner image
 * control. Failures are reported through the ImageLoadFailed event. Each load makes a fresh
 * cancellation source and restarts a ten-second dispatcher timer; if the timer fires first, it
 * cancels the pending request. The token source, timer and HttpClient are per-instance state, and
 * each load's finally block stops the timer and disposes that token source.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows.Threading;
using System;
using System.IO;

namespace PelroLor.UserCtrl
{
    public partial class ImageLoad : UserControl
    {
        public static DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(string), typeof(ImageLoad));
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private CancellationTokenSource _cts;
        private readonly DispatcherTimer _timeoutTimer;
        private readonly HttpClient _httpClient = new HttpClient();
        public ImageLoad()
        {
            InitializeComponent();
            _timeoutTimer = new DispatcherTimer(TimeSpan.FromSeconds(10), DispatcherPriority.Normal, OnTimeout, Application.Current.Dispatcher);
        }

        public event EventHandler<ImageLoadFailedEventArgs> ImageLoadFailed;

        /// <summary>
        /// Because this is async void, callers cannot await it; every exception is caught below and
        /// raised as ImageLoadFailed instead of being thrown.
        /// </summary>
        public async void LoadImageAsync(string imageUrl)
        {            
            try
            {
                // 重置超时计时器
                _timeoutTimer.Stop();
                _cts = new CancellationTokenSource();
                _timeoutTimer.Start();

                // 异步请求图片流
                var response = await _httpClient.GetAsync(imageUrl, _cts.Token);
                // A non-success status throws here and is reported by the general catch, with
                // IsTimeout false and the exception's message.
                response.EnsureSuccessStatusCode();
                Stream imageStream = await response.Content.ReadAsStreamAsync(_cts.Token);

                // 在UI线程创建BitmapImage                
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = imageStream;
                    // OnLoad reads the whole stream during EndInit, so the bitmap no longer needs
                    // the response stream; Freeze then makes it immutable and usable across
                    // threads.
                    image.CacheOption = BitmapCacheOption.OnLoad; // 关键设置
                    image.EndInit();
                    image.Freeze(); // 冻结提升性能
                    // Example: with MaxWidth 400, a 300-pixel-wide image keeps its native size and
                    // an 800-pixel one is scaled down uniformly. MaxWidth defaults to infinity, so
                    // unless it is set, every image shows unscaled.
                    if (image.PixelWidth < this.MaxWidth) 
                    {
                        ImageControl.Stretch = Stretch.None;

                    }
                    else
                    {
                        ImageControl.Stretch = Stretch.Uniform;
                    }
                    ImageControl.Source = image;
                });
                _timeoutTimer.Stop();
            }
            catch (OperationCanceledException)
            {
                // 超时处理
                ImageLoadFailed?.Invoke(this, new ImageLoadFailedEventArgs(isTimeout: true));
            }
            catch (Exception ex)
            {
                // 上报其他错误
                ImageLoadFailed?.Invoke(this, new ImageLoadFailedEventArgs(isTimeout: false, ex.Message));
            }
            finally
            {
                _timeoutTimer.Stop();
                _cts?.Dispose();
            }
            
        }

        private void OnTimeout(object sender, EventArgs e)
        {
            _cts?.Cancel();
            ImageLoadFailed?.Invoke(this, new ImageLoadFailedEventArgs(isTimeout: true));
        }

        /// <summary>
        /// After the client is disposed, a later LoadImageAsync call fails and is reported as a
        /// non-timeout error.
        /// </summary>
        public void Dispose()
        {
            // 清理资源
            _httpClient?.Dispose();
            _timeoutTimer?.Stop();
            ImageControl.Source = null;  // 释放图像引用
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Source has no change callback, so only the value present when Loaded fires is
            // fetched.
            LoadImageAsync(Source);
        }
    }
    public class ImageLoadFailedEventArgs : EventArgs
    {
        public bool IsTimeout { get; }
        public string ErrorMessage { get; }

        public ImageLoadFailedEventArgs(bool isTimeout, string? errorMessage = null)
        {
            IsTimeout = isTimeout;
            ErrorMessage = errorMessage;
        }
    }
}
