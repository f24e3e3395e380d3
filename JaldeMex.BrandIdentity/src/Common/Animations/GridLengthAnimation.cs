/*
 * Animates a GridLength, such as a grid column or row size, by interpolating linearly from From to
 * To as the clock advances. GetCurrentValue reads only its own From and To dependency properties,
 * not the default values WPF passes in, and gives the result the Star unit when To is star,
 * otherwise Pixel.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace JaldeMex.BrandIdentity.Common.Animations
{
    public class GridLengthAnimation : AnimationTimeline
    {
        #region Public Dependency Properties

        public static readonly DependencyProperty FromProperty = DependencyProperty.Register(
                    name: "From",
                    propertyType: typeof(GridLength),
                    ownerType: typeof(GridLengthAnimation));

        public static readonly DependencyProperty ToProperty = DependencyProperty.Register(
                    name: "To",
                    propertyType: typeof(GridLength),
                    ownerType: typeof(GridLengthAnimation));

        #endregion

        #region Constructors

        public GridLengthAnimation()
        {
        }

        #endregion

        #region Properties

        public GridLength From
        {
            get
            {
                return (GridLength)GetValue(FromProperty);
            }

            set
            {
                SetValue(FromProperty, value);
            }
        }

        public GridLength To
        {
            get
            {
                return (GridLength)GetValue(ToProperty);
            }

            set
            {
                SetValue(ToProperty, value);
            }
        }

        /// <summary>
        /// WPF only lets this animation drive properties whose type is GridLength.
        /// </summary>
        public override Type TargetPropertyType
        {
            get { return typeof(GridLength); }
        }

        #endregion

        #region Methods

        public override object GetCurrentValue(
                    object defaultOriginValue,
                    object defaultDestinationValue,
                    AnimationClock animationClock)
        {
            var originValue = From.Value;
            var destinationValue = To.Value;

            var animatedGridLength = new GridLength(100, GridUnitType.Auto);

            // Both branches give From + progress × (To − From); for From 200, To 50 at progress
            // 0.25 the first yields 0.75 × 150 + 50 = 162.5.
            if (originValue > destinationValue)
            {
                var size = ((1 - animationClock.CurrentProgress.Value) * (originValue - destinationValue)) + destinationValue;

                // From's unit is ignored; only its numeric Value is used, in To's unit.
                animatedGridLength = new GridLength(size, To.IsStar ? GridUnitType.Star : GridUnitType.Pixel);
            }
            else
            {
                var size = (animationClock.CurrentProgress.Value * (destinationValue - originValue)) + originValue;

                animatedGridLength = new GridLength(size, To.IsStar ? GridUnitType.Star : GridUnitType.Pixel);
            }

            return animatedGridLength;
        }

        /// <summary>
        /// Freezable cloning calls this for a blank instance; the base class then copies From and
        /// To onto it.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        #endregion
    }
}
