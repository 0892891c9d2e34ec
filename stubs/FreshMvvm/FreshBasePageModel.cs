// Stand-in for FreshMvvm's page model base: change notification, navigation data hooks and page events.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler PageWasPopped;

        public IPageModelCoreMethods CoreMethods { get; set; }

        public FreshBasePageModel PreviousPageModel { get; set; }

        public Page CurrentPage { get; internal set; }

        /// <summary>
        /// Called with the data given when the page model is resolved or pushed.
        /// </summary>
        public virtual void Init(object initData)
        {
        }

        /// <summary>
        /// Called with the data the next page model returned when it was popped.
        /// </summary>
        public virtual void ReverseInit(object returnedData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RaisePageWasPopped()
        {
            PageWasPopped?.Invoke(this, EventArgs.Empty);
        }

        internal void WirePage(Page page)
        {
            CurrentPage = page;
            page.Appearing += ViewIsAppearing;
            page.Disappearing += ViewIsDisappearing;
        }
    }
}
