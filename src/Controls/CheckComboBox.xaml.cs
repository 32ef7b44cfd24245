/*
 * Shows a drop-down list of checkable entries and keeps a caller-supplied selection list in step
 * with the check marks. Each source item is wrapped in an InternalItem that holds its own checked
 * flag. Replacing ItemsSource or SelectedItems, or editing either when it raises change
 * notifications, rebuilds the wrappers. Toggling a wrapper writes the checked items back into
 * SelectedItems and refreshes the summary text. Keyboard handling closes the popup, toggles the
 * focused row and jumps to entries by their first letter.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obvozo.Fundamental;
using Obvozo.Fundamental.Collections;

namespace ColorStatusExecutableAction.Controls;

public partial class CheckComboBox : UserControl
{
    #region Private Class

    /// <summary>
    /// Wraps one source item so its check state lives here rather than on the item itself;
    /// InternalItemChanged is wired to the wrapper collection's ItemChanged event to react when
    /// this flag is set.
    /// </summary>
    private sealed class InternalItem(object item) : BindingBase
    {
        private bool isSelected;
        public object Item { get; } = item;

        public bool IsSelected
        {
            get => isSelected;
            set => SetAndRaise(ref isSelected, value);
        }
    }

    #endregion

    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
        nameof(ItemsSource),
        typeof(IList),
        typeof(CheckComboBox),
        new UIPropertyMetadata(null, ItemsSourceChanged));

    public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
        nameof(SelectedItems),
        typeof(IList),
        typeof(CheckComboBox),
        new UIPropertyMetadata(null, SelectedItemsChanged));

    /// <summary>
    /// Text placed between entries in the summary; the default is a comma and a space, so items A
    /// and B show as "A, B".
    /// </summary>
    public static readonly DependencyProperty DisplaySeparatorProperty = DependencyProperty.Register(
        nameof(DisplaySeparator),
        typeof(string),
        typeof(CheckComboBox),
        new UIPropertyMetadata(", ", DisplaySeparatorChanged));

    /// <summary>
    /// Null until ItemsSource is set; RefreshInternalItems replaces it as a whole rather than
    /// editing it.
    /// </summary>
    private InternalObservableCollection<InternalItem>? internalItems;

    public CheckComboBox()
    {
        InitializeComponent();
        // Focusing the list on open lets arrow, space and letter keys act on rows straight away.
        PART_Popup.Opened += (s, e) =>
        {
            PART_ListView.Focus();
            DropDownOpened?.Invoke(this, EventArgs.Empty);
        };
        // Both lists are still null here, so this only blanks the summary text.
        RefreshText();
    }

    /// <summary>
    /// Upon being opened, this event is raised.
    /// </summary>
    public event EventHandler? DropDownOpened;

    #region Items Source

    public IList? ItemsSource
    {
        get => (IList?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    private void ItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs nccea) =>
        RefreshInternalItems();

    private static void ItemsSourceChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dpcea)
    {
        CheckComboBox checkComboBox = (CheckComboBox)dependencyObject;

        // Moving the handler from the old collection to the new one keeps edits to a replaced
        // collection from rebuilding this control.
        if (dpcea.OldValue is INotifyCollectionChanged oldValue)
        {
            oldValue.CollectionChanged -= checkComboBox.ItemsSourceCollectionChanged;
        }

        if (dpcea.NewValue is INotifyCollectionChanged newValue)
        {
            newValue.CollectionChanged += checkComboBox.ItemsSourceCollectionChanged;
        }

        checkComboBox.RefreshInternalItems();
    }

    #endregion

    #region Selected Items

    public IList? SelectedItems
    {
        get => (IList?)GetValue(SelectedItemsProperty);
        set => SetValue(SelectedItemsProperty, value);
    }

    private void SelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs nccea) =>
        RefreshInternalItems();

    private static void SelectedItemsChanged(
        DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs dpcea)
    {
        CheckComboBox checkComboBox = (CheckComboBox)dependencyObject;

        // Same handler swap as for ItemsSource, so adds and removes in the caller's selection list
        // re-sync the check marks.
        if (dpcea.OldValue is INotifyCollectionChanged oldValue)
        {
            oldValue.CollectionChanged -= checkComboBox.SelectedItemsCollectionChanged;
        }

        if (dpcea.NewValue is INotifyCollectionChanged newValue)
        {
            newValue.CollectionChanged += checkComboBox.SelectedItemsCollectionChanged;
        }

        checkComboBox.RefreshInternalItems();
    }

    #endregion

    #region Display Separator

    public string DisplaySeparator
    {
        get => (string)GetValue(DisplaySeparatorProperty);
        set => SetValue(DisplaySeparatorProperty, value);
    }

    private static void DisplaySeparatorChanged(
        DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs dpcea)
    {
        CheckComboBox checkComboBox = (CheckComboBox)dependencyObject;

        checkComboBox.RefreshText();
    }

    #endregion

    #region Event Handler

    /// <summary>
    /// Runs when a wrapper's check state changes. The selection is updated first so RefreshText
    /// reads the new SelectedItems; if SelectedItems raises change notifications, that write also
    /// ends in RefreshInternalItems rebuilding the wrappers.
    /// </summary>
    private void InternalItemChanged(object? sender, ItemChangedEventArgs e)
    {
        RefreshSelectedItems();
        RefreshText();
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Edits target in place to match source's order and contents, so a bound observable list sees
    /// single changes rather than a reset. Example: target [A,B,C], source [B,C]: at i=0, B is
    /// found at 1 and moved to 0, giving [B,A,C]; at i=1, C is moved from 2, giving [B,C,A]; the
    /// trailing loop then trims this to [B,C].
    /// </summary>
    private static void SyncLists(IList target, IList source)
    {
        for (int i = 0; i < source.Count; i++)
        {
            if (i >= target.Count)
            {
                target.Add(source[i]);
            }
            else if (target[i] != source[i])
            {
                int oldIndex = target.IndexOf(source[i]);

                if (oldIndex > i)
                {
                    target.RemoveAt(oldIndex);
                    target.Insert(i, source[i]);
                }
                else
                {
                    target.Insert(i, source[i]);
                }
            }
        }

        // Entries past source's length are left over from items that are no longer selected.
        while (target.Count > source.Count)
        {
            target.RemoveAt(target.Count - 1);
        }
    }

    #endregion

    #region Private Methods

    private void RefreshSelectedItems()
    {
        if (SelectedItems != null)
        {
            // Takes the checked wrappers in list order, so SelectedItems ends up ordered like
            // ItemsSource rather than by click order.
            List<object> selectedItemsNew = internalItems
                                           .Where(ii => ii.IsSelected)
                                           .Select(ii => ii.Item)
                                           .ToList();

            SyncLists(SelectedItems, selectedItemsNew);
        }
    }

    private void RefreshText()
    {
        // SelectedItems is used when it is set; otherwise the checked wrappers are used. With
        // nothing selected, or neither list present, the summary is an empty string.
        if ((SelectedItems?.Cast<object>() ?? internalItems?
                                              .Where(i => i.IsSelected)
                                              .Select(i => i.Item))
           is { } selectedItems && selectedItems.Any())
        {
            PART_TextBlock.Text = string.Join(
                DisplaySeparator,
                selectedItems.Select(i => i.ToString()));
        }
        else
        {
            PART_TextBlock.Text = "";
        }
    }

    /// <summary>
    /// Rebuilds every wrapper rather than patching them. The old collection is unhooked first so
    /// that stale wrappers no longer trigger selection writes.
    /// </summary>
    private void RefreshInternalItems()
    {
        if (internalItems != null)
        {
            internalItems.ItemChanged -= InternalItemChanged;
            internalItems = null;
        }

        if (ItemsSource != null)
        {
            // Distinct drops duplicate source items, so each one shows only once. The initial
            // check state comes from membership in SelectedItems, and every item starts unchecked
            // when SelectedItems is null.
            internalItems = new InternalObservableCollection<InternalItem>(
                ItemsSource.Cast<object>()
                           .Distinct()
                           .Select(i => new InternalItem(i) { IsSelected = SelectedItems?.Contains(i) ?? false }));
        }

        if (internalItems != null)
        {
            internalItems.ItemChanged += InternalItemChanged;
        }

        PART_ListView.ItemsSource = internalItems;
        RefreshText();
    }

    #endregion

    #region Events

    /// <summary>
    /// Escape and Space are always consumed; letter keys are consumed even when no entry matches.
    /// </summary>
    private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            PART_Popup.IsOpen = false;

            e.Handled = true;
        }
        else if (e.Key == Key.Space)
        {
            // Acts only when a row container has focus; when focus is elsewhere the key changes no
            // state.
            if (Keyboard.FocusedElement is ListViewItem { DataContext: InternalItem focusedItem })
            {
                focusedItem.IsSelected = !focusedItem.IsSelected;
            }

            e.Handled = true;
        }
        else
        {
            // Maps A–Z to lowercase letters for comparison; digits and other keys fall through
            // unhandled.
            char? character = e.Key switch
            {
                Key.A => 'a',
                Key.B => 'b',
                Key.C => 'c',
                Key.D => 'd',
                Key.E => 'e',
                Key.F => 'f',
                Key.G => 'g',
                Key.H => 'h',
                Key.I => 'i',
                Key.J => 'j',
                Key.K => 'k',
                Key.L => 'l',
                Key.M => 'm',
                Key.N => 'n',
                Key.O => 'o',
                Key.P => 'p',
                Key.Q => 'q',
                Key.R => 'r',
                Key.S => 's',
                Key.T => 't',
                Key.U => 'u',
                Key.V => 'v',
                Key.W => 'w',
                Key.X => 'x',
                Key.Y => 'y',
                Key.Z => 'z',
                _ => null
            };

            if (character.HasValue)
            {
                // Finds the first entry, in display order, whose text starts with the typed
                // letter, comparing case-insensitively through invariant lowercasing.
                InternalItem? ii = PART_ListView.Items.Cast<InternalItem>()
                                                .FirstOrDefault(ii => char.ToLower(
                                                                          (ii.Item?.ToString() ?? "").FirstOrDefault(),
                                                                          System.Globalization.CultureInfo
                                                                              .InvariantCulture) ==
                                                                      character.Value);
                if (ii != null)
                {
                    // Brings the row into view before focusing it; the cast and null check skip
                    // focusing when no container exists for the item.
                    PART_ListView.ScrollIntoView(ii);
                    (PART_ListView.ItemContainerGenerator.ContainerFromItem(ii) as ListViewItem)?.Focus();
                }

                e.Handled = true;
            }
        }
    }

    #endregion
}
