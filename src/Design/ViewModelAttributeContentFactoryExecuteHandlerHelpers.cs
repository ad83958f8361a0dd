using NationalInstruments.Shell;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Static class that helps with implementations of IConfigContentFactory inheritors.
    /// </summary>
    public static class ViewModelAttributeContentFactoryExecuteHandlerHelpers
    {
        /// <summary>
        /// Determine and return if the view model attribute content factory command canExecute.
        /// Takes into account if it's in multiselect case.
        /// </summary>
        public static bool DetermineCanExecute(IViewModelAttribute viewModelAttribute, bool canConfigureChannel, DocumentEditSite documentSite)
        {
            // All three must hold: the attribute is editable, the channel can be configured, and
            // the task document is not reserved.
            return ViewModelAttributeCanExecute(viewModelAttribute) && canConfigureChannel && !TaskCommandUtility.TaskDocumentIsReserved(documentSite);
        }

        /// <summary>
        /// Set the italics and text parameters on a text command parameter.
        /// </summary>
        public static void SetTextParameterAttributes(IStringViewModelAttribute stringViewModelAttribute, TextCommandParameter textParameter)
        {
            // While the attribute is pending, the parameter keeps its previous text and italic
            // state instead of showing an unsettled value.
            if (!stringViewModelAttribute.Pending)
            {
                textParameter.Italicize = stringViewModelAttribute.FontStyle == FontStyle.Italic;
                textParameter.Text = stringViewModelAttribute.CurrentValue; 
            }
        }

        /// <summary>
        /// Determines whether the parameter can be edited.
        /// </summary>
        /// <param name="viewModelAttribute">The parameter in question.</param>
        /// <returns>Indication of whether parameter can be edited, or is disabled. </returns>
        public static bool ViewModelAttributeCanExecute(IViewModelAttribute viewModelAttribute)
        {
            // Attributes that do not take part in multiselect stay disabled even when available,
            // so a command never edits a value the whole selection cannot share.
            return viewModelAttribute.Available && viewModelAttribute.ParticipatesInMultiselect;
        }
    }
}
