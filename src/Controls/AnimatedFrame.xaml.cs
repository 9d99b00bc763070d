/*
 * Fades the current content out before each navigation, then replays that navigation and fades
 * back in. The Navigating handler cancels the first request, stores its arguments and starts the
 * "FadeOut" storyboard resource. When that storyboard completes, a flag lets the replayed request
 * through, and a queued dispatcher callback starts "FadeIn". The flag is cleared at the end of
 * every Navigating call, so only one request gets past per fade.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace myPlayer.Controls
{
    /// <summary>
    /// Interaction logic for AnimatedFrame.xaml
    /// </summary>
    public partial class AnimatedFrame : Frame
    {
        public AnimatedFrame()
        {
            InitializeComponent();
            this.Navigating += AnimatedFrame_Navigating;
        }

        private bool _allowDirectNavigation;
        private NavigatingCancelEventArgs _navArgs;

        private void AnimatedFrame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // A request is intercepted only if there is content to fade, it is not the replay, and
            // its URI differs from the current one; the first navigation and same-URI requests
            // pass straight through.
            if (this.Content != null && !this._allowDirectNavigation && e.Uri != this.CurrentSource)
            {
                _navArgs = e;
                e.Cancel = true;
                var story = this.FindResource("FadeOut") as Storyboard;
                story.Completed += Storyboard_Completed;
                story.Begin();
            }

            // Cleared on every call, so the replayed navigation uses up the pass and the next
            // request is animated again.
            _allowDirectNavigation = false;
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            // Set before navigating so that the Navigating event raised by the replay is not
            // cancelled again. The handler is then detached, because it is attached anew on every
            // intercepted request.
            _allowDirectNavigation = true;
            (this.FindResource("FadeOut") as Storyboard).Completed -= Storyboard_Completed;

            // Do the navigation
            switch (_navArgs.NavigationMode)
            {
                case NavigationMode.New:
                    // A New navigation with no URI was made with an object, so the stored content
                    // is navigated to instead.
                    if (_navArgs.Uri == null)
                        this.Navigate(_navArgs.Content);
                    else
                        this.Navigate(_navArgs.Uri);
                    break;
                case NavigationMode.Back:
                    if (this.CanGoBack)
                        this.GoBack();
                    break;
                case NavigationMode.Forward:
                    if (this.CanGoForward)
                        this.GoForward();
                    break;
                case NavigationMode.Refresh:
                    this.Refresh();
                    break;
            }

            //Fade in again after rendering is done
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart
                (
                    delegate
                    { 
                        var story = this.FindResource("FadeIn") as Storyboard;
                        story.Begin();
                    }
                ));
        }
    }
}
