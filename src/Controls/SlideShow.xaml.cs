/*
 * Shows a looping sequence of image URIs, one per timer interval. A tick advances the enumerator
 * and starts the fade-out; the fade-out's completion loads the current URI as a bitmap, and that
 * bitmap's download completion shows it, pans it if it is too tall, and fades it in.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
namespace myPlayer.Controls
{
  /// <summary>
  /// Interaction logic for SlideShow.xaml
  /// </summary>
  public partial class SlideShow : UserControl
  {
    DispatcherTimer _timer;
    TimeSpan _duration = TimeSpan.FromSeconds(10);
    public TimeSpan Duration
    {
      get { return _duration; }
      set 
      { 
        _duration = value;
        _timer.Interval = _duration;
      }
    }

    Storyboard _fadeIn;
    Storyboard _fadeOut;

    IEnumerator<string> _images;
    public IEnumerator<string> Images
    {
      get { return _images; }
      set
      {
        _images = value;
        _fadeOut.Begin();
        
        // A null sequence clears the image and stops the timer; otherwise one immediate tick moves
        // onto the first image before the timer takes over.
        if (_images == null)
        {
          ImageSlide.Source = null;
          _timer.Stop();
          return;
        }

        TimerSlideShow_Tick(null, EventArgs.Empty);
        _timer.Start();
      }
    }

    public SlideShow()
    {
      InitializeComponent();

      _fadeIn = this.FindResource("FadeIn") as Storyboard;
      _fadeOut = this.FindResource("FadeOut") as Storyboard;
      _fadeOut.Completed += new EventHandler(_fadeOut_Completed);

      _timer = new DispatcherTimer();
      _timer.Interval = _duration;
      _timer.Tick += new EventHandler(TimerSlideShow_Tick);
    }

    void _fadeOut_Completed(object sender, EventArgs e)
    {
      if (_images == null || _images.Current == null)
      { 
        return; 
      }

      string u = _images.Current;
      if (u == null)
      { 
        return; 
      }
      BitmapImage bi = new BitmapImage();
      bi.DownloadCompleted += new EventHandler(bi_DownloadCompleted);
      bi.BeginInit();
      bi.UriSource = new Uri(u);
      bi.EndInit();
    }

    void TimerSlideShow_Tick(object sender, EventArgs e)
    {
      // At the end of the sequence it resets and steps onto the first item again, so the show
      // loops.
      if (!_images.MoveNext())
      {
        _images.Reset();
        _images.MoveNext();
      }
      _fadeOut.Begin();
    }

    void bi_DownloadCompleted(object sender, EventArgs e)
    {
      BitmapImage bi = sender as BitmapImage;
      bi.DownloadCompleted -= bi_DownloadCompleted;
      if (bi == null) return;
      ImageSlide.Source = bi;
      // Space left below the image when it is scaled to the control's width; e.g. a 400x300
      // control and an 800x1000 image give 300 - 500 = -200, so the bottom margin animates from 0
      // to -200 over Duration, panning down the tall image.
      double h = ActualHeight - (bi.Height * ActualWidth / bi.Width);
      if (h < 0)
      {
        ThicknessAnimation ta = new ThicknessAnimation();
        ta.DecelerationRatio = 0.8;
        ta.From = new Thickness(0);
        ta.To = new Thickness(0,0,0,h);
        ta.Duration = _duration;

        ImageSlide.BeginAnimation(MarginProperty, ta);
      }
      _fadeIn.Begin();
    }

    void da_Completed(object sender, EventArgs e)
    {
      (sender as AnimationClock).Completed -= new EventHandler(da_Completed);
      if (!_images.MoveNext()) 
      { 
        _images.Reset(); 
      }
      _fadeOut.Begin();
    }
  }
}
