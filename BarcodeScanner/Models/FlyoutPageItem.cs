/*
 * Describes one flyout menu entry. Only Title is a bindable property, so only changes to Title
 * notify bound views. IconSource, TargetType and Code are plain properties that raise no change.
 */
using System;
using Xamarin.Forms;

namespace BarcodeScanner.Models;

public class FlyoutPageItem : BindableObject
{
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title),
            typeof(string),
            typeof(FlyoutPageItem),
            string.Empty);

    public string IconSource { get; set; }

    public Type TargetType { get; set; }

    public string Code { get; set; }

    public string Title
    {
        get { return (string)GetValue(TitleProperty); }
        set { SetValue(TitleProperty, value); }
    }
}
