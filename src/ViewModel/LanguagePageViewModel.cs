/*
 * Offers a fixed list of three interface languages and keeps the updater's language in step with
 * the user's pick. The list is built on the first read of AvailableLanguages. At that point the
 * option that matches the current culture is preselected and also passed to the updater as its
 * default. Later selections go through each option's PropertyChanged handler, which sets
 * FirmwareUpdater.Language and asks the wizard to refresh its page titles. Leaving the page logs
 * the chosen language, and the page never blocks moving on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CaldeNex.Model;

namespace CaldeNex.ViewModel
{
    /// <summary>
    /// Allows the user to choose the interface language.
    /// </summary>
    public class LanguagePageViewModel : WizardPageViewModelBase
    {
        /// <summary>
        /// Null until AvailableLanguages is first read.
        /// </summary>
        private ReadOnlyCollection<OptionViewModel<Model.Language>> _availableLanguages;
        /// <summary>
        /// Kept only so the page titles can be refreshed after the language changes.
        /// </summary>
        private WizardViewModel _wizardWindow;

        public LanguagePageViewModel(FirmwareUpdater firmwareUpdater, WizardViewModel wizardWindow)
            : base(firmwareUpdater)
        {
            _wizardWindow = wizardWindow;
        }

        public ReadOnlyCollection<OptionViewModel<Model.Language>> AvailableLanguages
        {
            get
            {
                // Built once, so every later read returns the same collection and the handlers are
                // attached only once.
                if (_availableLanguages == null)
                {
                    CreateAvailableLanguages();
                }

                return _availableLanguages;
            }
        }

        private void CreateAvailableLanguages()
        {
            List<OptionViewModel<Model.Language>> availableLanguages = new List<OptionViewModel<Model.Language>>();
            OptionViewModel<Model.Language> englishOption = new OptionViewModel<Model.Language>("English", Model.Language.English);
            OptionViewModel<Model.Language> frenchOption = new OptionViewModel<Model.Language>("Français", Model.Language.French);
            OptionViewModel<Model.Language> italianOption = new OptionViewModel<Model.Language>("Italiano", Model.Language.Italian);
            availableLanguages.Add(englishOption);
            availableLanguages.Add(frenchOption);
            availableLanguages.Add(italianOption);

            // For example, an Italian culture gives "it". Any code other than "it" or "fr" falls
            // through to English.
            string currentLanguage = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            System.Console.WriteLine("Current Language = " + currentLanguage);

            if (currentLanguage == "it")
            {
                // The default is set and the option is marked before the handlers are attached
                // below, so this initial choice never reaches OnLanguageOptionPropertyChanged and
                // FirmwareUpdater.Language is not assigned here.
                FirmwareUpdater.SetDefaultLanguage(Model.Language.Italian);
                italianOption.IsSelected = true; 
            }
            else if (currentLanguage == "fr")
            {
                FirmwareUpdater.SetDefaultLanguage(Model.Language.French);
                frenchOption.IsSelected = true; 
            }
            else
            {
                FirmwareUpdater.SetDefaultLanguage(Model.Language.English);
                englishOption.IsSelected = true; 
            }

            foreach (OptionViewModel<Model.Language> option in availableLanguages)
            {
                option.PropertyChanged += OnLanguageOptionPropertyChanged;
            }

            _availableLanguages = new ReadOnlyCollection<OptionViewModel<Model.Language>>(availableLanguages);
        }

        private void OnLanguageOptionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OptionViewModel<Model.Language> option = sender as OptionViewModel<Model.Language>;

            // The handler runs for any property change of an option, but it acts only while that
            // option's IsSelected is true. A change that leaves it false does nothing.
            if (option.IsSelected)
            {
                FirmwareUpdater.Language = option.GetValue();
                _wizardWindow.UpdatePageTitles();
            }
        }

        public override string PageTitle
        {
            get { return CaldeNex.Translations.Strings.LanguagePage_Title; }
        }

        internal override void OnPageEnter()
        {
        }

        internal override void OnPageExit()
        {
            FirmwareUpdater.Log("Selected language: " + FirmwareUpdater.Language);
        }

        /// <summary>
        /// Always true. One option is preselected whenever the list is built.
        /// </summary>
        internal override bool IsValidPage()
        {
            return true;
        }
    }

}
