/*
 * Rich text box whose displayed document can be set through data binding: a FlowDocument
 * dependency property forwards each new value into the control's Document.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Dratavo.DorriRo.Utility.Admin.Framework.UserControls
{
    public partial class BindableRichTextBox : RichTextBox
    {
        /// <summary>
        /// Bindings set the value without calling the CLR setter, so the copy into Document lives
        /// in the change callback rather than in the property setter.
        /// </summary>
        public static readonly DependencyProperty FlowDocumentProperty = DependencyProperty.Register(
            "FlowDocument",
            typeof(FlowDocument),
            typeof(BindableRichTextBox),
            new PropertyMetadata(OnFlowDocumentChanged));

        public BindableRichTextBox()
        {
            InitializeComponent();
        }

        public FlowDocument FlowDocument
        {
            get => (FlowDocument)GetValue(FlowDocumentProperty);
            set => SetValue(FlowDocumentProperty, value);
        }

        private static void OnFlowDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BindableRichTextBox rtb)
            {
                rtb.Document = rtb.FlowDocument;
            }
        }
    }
}
