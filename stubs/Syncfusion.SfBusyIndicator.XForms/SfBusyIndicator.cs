// Stand-in for Syncfusion's busy indicator (SfBusyIndicator): a view with the bindable properties
// the pages set. It draws nothing.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    /// <summary>
    /// Only Ball is defined here, while Syncfusion's own enum lists many animation kinds, so only
    /// Ball can be set with this stub.
    /// </summary>
    public enum AnimationTypes { Ball }

    public class SfBusyIndicator : View
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SfBusyIndicator));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfBusyIndicator), false);
        public static readonly BindableProperty AnimationTypeProperty = BindableProperty.Create(nameof(AnimationType), typeof(AnimationTypes), typeof(SfBusyIndicator), AnimationTypes.Ball);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfBusyIndicator), Color.Default);
        public static readonly BindableProperty ViewBoxHeightProperty = BindableProperty.Create(nameof(ViewBoxHeight), typeof(double), typeof(SfBusyIndicator), 0.0);
        public static readonly BindableProperty ViewBoxWidthProperty = BindableProperty.Create(nameof(ViewBoxWidth), typeof(double), typeof(SfBusyIndicator), 0.0);

        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public bool IsBusy { get { return (bool)GetValue(IsBusyProperty); } set { SetValue(IsBusyProperty, value); } }
        public AnimationTypes AnimationType { get { return (AnimationTypes)GetValue(AnimationTypeProperty); } set { SetValue(AnimationTypeProperty, value); } }
        public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
        public double ViewBoxHeight { get { return (double)GetValue(ViewBoxHeightProperty); } set { SetValue(ViewBoxHeightProperty, value); } }
        public double ViewBoxWidth { get { return (double)GetValue(ViewBoxWidthProperty); } set { SetValue(ViewBoxWidthProperty, value); } }
    }
}
