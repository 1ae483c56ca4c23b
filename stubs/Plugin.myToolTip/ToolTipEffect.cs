// Stand-in for the Plugin.myToolTip package: the tooltip settings a view carries. Off a phone no
// tooltip is drawn; the attached properties only keep what the XAML sets.
using Xamarin.Forms;

namespace Plugin.myToolTip
{
    /// <summary>
    /// Which side of the view the tooltip appears on.
    /// </summary>
    public enum ToolTipPosition
    {
        Left,
        Top,
        Right,
        Bottom
    }

    /// <summary>
    /// Attached properties describing a view's tooltip.
    /// </summary>
    public static class ToolTipEffect
    {
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(ToolTipEffect), Color.Default);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(int), typeof(ToolTipEffect), 0);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.CreateAttached("TextColor", typeof(Color), typeof(ToolTipEffect), Color.Default);

        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.CreateAttached("IsVisible", typeof(bool), typeof(ToolTipEffect), false);

        public static readonly BindableProperty PaddingProperty =
            BindableProperty.CreateAttached("Padding", typeof(Thickness), typeof(ToolTipEffect), default(Thickness));

        public static readonly BindableProperty PositionProperty =
            BindableProperty.CreateAttached("Position", typeof(ToolTipPosition), typeof(ToolTipEffect), ToolTipPosition.Bottom);

        public static readonly BindableProperty TextProperty =
            BindableProperty.CreateAttached("Text", typeof(string), typeof(ToolTipEffect), null);

        public static Color GetBackgroundColor(BindableObject view) => (Color)view.GetValue(BackgroundColorProperty);

        public static void SetBackgroundColor(BindableObject view, Color value) => view.SetValue(BackgroundColorProperty, value);

        public static int GetCornerRadius(BindableObject view) => (int)view.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(BindableObject view, int value) => view.SetValue(CornerRadiusProperty, value);

        public static Color GetTextColor(BindableObject view) => (Color)view.GetValue(TextColorProperty);

        public static void SetTextColor(BindableObject view, Color value) => view.SetValue(TextColorProperty, value);

        public static bool GetIsVisible(BindableObject view) => (bool)view.GetValue(IsVisibleProperty);

        public static void SetIsVisible(BindableObject view, bool value) => view.SetValue(IsVisibleProperty, value);

        public static Thickness GetPadding(BindableObject view) => (Thickness)view.GetValue(PaddingProperty);

        public static void SetPadding(BindableObject view, Thickness value) => view.SetValue(PaddingProperty, value);

        public static ToolTipPosition GetPosition(BindableObject view) => (ToolTipPosition)view.GetValue(PositionProperty);

        public static void SetPosition(BindableObject view, ToolTipPosition value) => view.SetValue(PositionProperty, value);

        public static string GetText(BindableObject view) => (string)view.GetValue(TextProperty);

        public static void SetText(BindableObject view, string value) => view.SetValue(TextProperty, value);
    }
}
