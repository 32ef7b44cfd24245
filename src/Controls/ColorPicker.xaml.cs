/*
 * Holds one chosen color for the picker's markup to edit, exposed as a dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ColorStatusExecutableAction.Controls;

public partial class ColorPicker : UserControl
{
    /// <summary>
    /// Binds two-way by default, so a plain binding writes picks back to its source; when unset the
    /// value is default(Color), with all channels zero.
    /// </summary>
    public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
                                                                            nameof(SelectedColor),
                                                                            typeof(Color),
                                                                            typeof(ColorPicker),
                                                                            new FrameworkPropertyMetadata(default(Color),
                                                                                FrameworkPropertyMetadataOptions
                                                                                   .BindsTwoWayByDefault));

    public ColorPicker() => InitializeComponent();

    public Color SelectedColor
    {
        get => (Color)GetValue(SelectedColorProperty);
        set => SetValue(SelectedColorProperty, value);
    }
}
