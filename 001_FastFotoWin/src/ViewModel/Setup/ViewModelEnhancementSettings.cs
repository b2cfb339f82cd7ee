/*
 * Binds the enhancement check boxes and radio buttons directly to ConfigManager. Each getter reads
 * the setting, and each setter writes it and then raises PropertyChanged for every property of the
 * object. Raising all of them keeps the derived values in step, including the enable flag, the
 * result visibility and the opposite radio button, because they all read the same ConfigManager
 * values. Labels are looked up from localization keys on every read.
 */
using System.Windows;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// The enhancement settings that the setup's step and the settings window's tab both offer,
    /// written straight into ConfigManager.
    /// </summary>
    public abstract class ViewModelEnhancementSettings : ViewModelBase
    {
        public bool isAutoEnhance
        {
            get { return ConfigManager.isAutoEnhance; }
            set { ConfigManager.isAutoEnhance = value; OnEnhancementChanged(); }
        }

        public bool shouldRemoveRedEyes
        {
            get { return ConfigManager.shouldRemoveRedEyes; }
            set { ConfigManager.shouldRemoveRedEyes = value; OnEnhancementChanged(); }
        }

        public bool shouldRestoreFadedColor
        {
            get { return ConfigManager.shouldRestoreFadedColor; }
            set { ConfigManager.shouldRestoreFadedColor = value; OnEnhancementChanged(); }
        }

        /// <summary>
        /// Enhancements go to a copy (the original kept) rather than to the original file.
        /// </summary>
        public bool shouldApplyToCopy
        {
            // Copy and original are one stored flag seen from two sides, so the two radio buttons
            // can never both be on.
            get { return !ConfigManager.shouldApplyEnchancementsToOriginal; }
            set { ConfigManager.shouldApplyEnchancementsToOriginal = !value; OnEnhancementChanged(); }
        }

        public bool shouldApplyToOriginal
        {
            get { return ConfigManager.shouldApplyEnchancementsToOriginal; }
            // This goes through shouldApplyToCopy so there is a single place that writes the flag
            // and raises the notifications. Setting this property to true stores true in
            // ConfigManager.
            set { shouldApplyToCopy = !value; }
        }

        /// <summary>
        /// Where to apply enhancements only matters while one is on.
        /// </summary>
        public bool isApplyChoiceEnabled => ConfigManager.hasEnchancement;

        /// <summary>
        /// Using Hidden rather than Collapsed keeps the enhanced preview's layout space reserved
        /// while no enhancement is on.
        /// </summary>
        public Visibility visibilityEnhancedResult => ConfigManager.hasEnchancement ? Visibility.Visible : Visibility.Hidden;

        public string labelOriginal => LocalizationManager.GetLocalizedString("original_photo");
        public string labelEnhanced => LocalizationManager.GetLocalizedString("enchanced_photo");
        public string labelWeSeeApply => LocalizationManager.GetLocalizedString("label_wee_see_apply");
        public string labelAutoEnhance => LocalizationManager.GetLocalizedString("button_autoenhance");
        public string labelRemoveRedEyes => LocalizationManager.GetLocalizedString("button_redeye");
        public string labelRestoreColors => LocalizationManager.GetLocalizedString("button_color_restore");
        public string labelApplyEnhancements => LocalizationManager.GetLocalizedString("label_apply_enhancements");
        public string labelApplyToOriginal => LocalizationManager.GetLocalizedString("apply_to_original");
        public string labelApplyToCopy => LocalizationManager.GetLocalizedString("apply_to_copy");
        public string labelHintApplyToCopy => LocalizationManager.GetLocalizedString("hint_apply_to_copy");

        private void OnEnhancementChanged()
        {
            PropertyChangedAll(this);
        }
    }
}
