using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using was.android.connect.common.clipboard;

namespace was.droidtransfer.features.clipboard.data;

internal class ClipboardDataTemplateSelector : DataTemplateSelector
{

    /// <summary>
    /// Set from XAML; a template left unset makes its matching items get null.
    /// </summary>
    public DataTemplate TextTemplate { get; set; }
    public DataTemplate HtmlTemplate { get; set; }
    public DataTemplate DefaultTemplate { get; set; }

    /// <summary>
    /// Anything not ClipboardData, or of a type other than text or HTML, falls back to
    /// DefaultTemplate.
    /// </summary>
    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
    {
        if (item is not ClipboardData clipboardData) return this.DefaultTemplate;
        return clipboardData.DataType switch
        {
            ClipboardDataType.Text => this.TextTemplate,
            ClipboardDataType.Html => this.HtmlTemplate,
            _ => this.DefaultTemplate
        };
    }
}
