using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FoodJournal.Controls.Containers
{
    /// <summary>
    /// Stacks the views of DesiredState top to bottom: views that join fade in, views that leave
    /// fade out and hide. Heights come from IAnimatingView when a view offers it, else from Measure.
    /// </summary>
    public class AnimatingStack : AbsoluteLayout
    {
        public class State
        {
            private readonly AnimatingStack stack;

            public State(AnimatingStack stack)
            {
                this.stack = stack;
            }

            public List<View> Contents { get; private set; } = new List<View>();

            public void SetContents(List<View> contents)
            {
                Contents = contents;
                stack.Animate();
            }
        }

        public State DesiredState { get; }

        protected bool animating;

        public AnimatingStack()
        {
            DesiredState = new State(this);
        }

        protected virtual void OnAnimationFinished()
        {
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (!animating)
                Arrange();
        }

        /// <summary>
        /// Places every view of DesiredState below the one before and sizes the stack to hold them.
        /// </summary>
        private void Arrange()
        {
            double y = 0;
            foreach (var view in DesiredState.Contents)
            {
                var height = view is IAnimatingView animatingView ? animatingView.GetTargetHeight(Width)
                    : view.Measure(Width > 0 ? Width : double.PositiveInfinity, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
                SetLayoutFlags(view, AbsoluteLayoutFlags.WidthProportional);
                SetLayoutBounds(view, new Rectangle(0, y, 1, height));
                y += height;
            }
            HeightRequest = y;
        }

        private async void Animate()
        {
            animating = true;
            var contents = DesiredState.Contents;
            foreach (var view in contents)
                view.IsVisible = true;
            Arrange();

            var fades = Children.Where(v => !contents.Contains(v)).Select(async v =>
            {
                await v.FadeTo(0);
                // A view that came back while fading out stays visible.
                v.IsVisible = DesiredState.Contents.Contains(v);
            }).Concat(contents.Select(v => v.FadeTo(1)));
            await Task.WhenAll(fades.ToList());

            animating = false;
            OnAnimationFinished();
        }
    }
}
