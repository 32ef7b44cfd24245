/*
 * Button whose popup hosts arbitrary content; opening the popup moves focus into that content and
 * notifies listeners through DropDownOpened.
 */
using System.Windows;
using System.Windows.Controls;

namespace ColorStatusExecutableAction.Controls;

/// <summary>
/// Interaction logic for DropDownButton.xaml
/// </summary>
public partial class DropDownButton : UserControl
{
    #region Dependency Properties

    /// <summary>
    /// Defines the Text dependency property.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        "Text",
        typeof(string),
        typeof(DropDownButton));

    /// <summary>
    /// Defines the DropDownContent dependency property.
    /// </summary>
    public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
        "DropDownContent",
        typeof(object),
        typeof(DropDownButton));

    #endregion

    public DropDownButton()
    {
        InitializeComponent();
        // Focus moves before the event fires, so handlers find focus already inside the drop-down
        // content.
        PART_Popup.Opened += (s, e) =>
        {
            PART_DropDownContent.Focus();
            DropDownOpened?.Invoke(this, EventArgs.Empty);
        };
    }

    /// <summary>
    /// Upon being opened, this event is raised.
    /// </summary>
    public event EventHandler? DropDownOpened;

    #region Dependency Property Wrapping

    /// <summary>
    /// The text shown on the button.
    /// </summary>
    public string Text
    {
        // The property is registered without metadata, so this returns null until a value is set.
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>
    /// The content shown in the drop-down.
    /// </summary>
    public object? DropDownContent
    {
        // Also null by default; any object may be supplied, whether or not it is a visual element.
        get => GetValue(DropDownContentProperty);
        set => SetValue(DropDownContentProperty, value);
    }

    #endregion
}
