using CaldeNex.Model;

namespace CaldeNex.ViewModel
{
    /// <summary>
    /// Last wizard page: says which version the device was updated to; Finish closes the wizard.
    /// </summary>
    public class EndPageViewModel : WizardPageViewModelBase
    {
        public EndPageViewModel(FirmwareUpdater firmwareUpdater) : base(firmwareUpdater)
        {
        }

        public override string PageTitle
        {
            get { return CaldeNex.Translations.Strings.EndPage_Title; }
        }

        internal override void OnPageEnter()
        {
        }

        internal override void OnPageExit()
        {
        }

        internal override bool IsValidPage()
        {
            return true;
        }
    }
}
