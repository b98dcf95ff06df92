/*
 * Dialog code-behind that edits one Powerline record and saves it through the powerline
 * repository, creating it in insert mode and updating it otherwise. Save runs Validate first, and
 * Validate checks the device selections, section and threshold numbers, terminals and line name.
 * It then asks the repository for lines that share either end and works out whether another record
 * already uses side A, side B or both. Validate also fills the device, terminal and circuit fields
 * that Save copies onto the Powerline, so those fields hold usable values only after Validate
 * succeeds. The TextChanged handler reverts any edit that breaks the character rule for its box.
 */
using NLog;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace LanreTor.View
{
    /// <summary>
    /// Interaction logic for PowerlineView.xaml
    /// </summary>
    public partial class PowerlineView : Window
    {
        private readonly IInstallationRepository installationRepository;
        private readonly IEquipmentRepository equipmentRepository;
        private readonly IPowerlineRepository powerlineRepository;
        /// <summary>
        /// The record being edited. Save writes the form values into this same instance before
        /// Create or Update, and Validate compares its Id and stored equipment ids against the
        /// current selection.
        /// </summary>
        private readonly Powerline powerTransmissionLine;
        private readonly bool isInsertMode;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Last accepted text for each TextBox, keyed by control name. textbox_TextChanged uses it
        /// to restore a box when new text fails that box's pattern.
        /// </summary>
        private Dictionary<string, string> previousText;
        /// <summary>
        /// Keys for existPowerlineDic in Validate. The key that ends up in existSide is also
        /// inserted into the duplicate warning as the side already in use.
        /// </summary>
        private readonly string sideA = "A";
        private readonly string sideB = "B";
        private readonly string bothSides = "A and B";
        ViewModel.PowerlineViewModel powerlineViewModel;
        public PowerlineView(IInstallationRepository installationRepository, IEquipmentRepository equipmentRepository, IPowerlineRepository powerlineRepository, Powerline powerTransmissionLine, bool isInsertMode)
        {
            InitializeComponent();
            // Section count and the label strings used in decimal error messages (Threshold,
            // Lengthkm, K) are read from this view model during validation.
            powerlineViewModel = new ViewModel.PowerlineViewModel(installationRepository, equipmentRepository, powerTransmissionLine, isInsertMode);
            this.DataContext = powerlineViewModel;
            this.installationRepository = installationRepository;
            this.equipmentRepository = equipmentRepository;
            this.powerlineRepository = powerlineRepository;
            this.powerTransmissionLine = powerTransmissionLine;
            this.isInsertMode = isInsertMode;
            comboBox_DeviceA.Focus();


            // Starts empty, so the first rejected input in a box clears that box to an empty
            // string.
            previousText = new Dictionary<string, string>();
        }

        /// <summary>
        /// Section B is reset to 0 and filled only when NumberOfSections is "2", so changing a line
        /// to one section clears its old B values. Convert.ToDecimal throws on unparsable text, so
        /// this relies on Validate having already parsed these boxes.
        /// </summary>
        private void LoadTransmissionLineSectionData()
        {
            powerTransmissionLine.LengthSectionA = Convert.ToDecimal(textBox_LengthSectionA.Text);
            powerTransmissionLine.KSectionA = Convert.ToDecimal(textBox_KSectionA.Text);
            powerTransmissionLine.LengthSectionB = Convert.ToDecimal(0);
            powerTransmissionLine.KSectionB = Convert.ToDecimal(0);
            if (powerlineViewModel.NumberOfSections == "2")
            {
                powerTransmissionLine.LengthSectionB = Convert.ToDecimal(textBox_LengthSectionB.Text);
                powerTransmissionLine.KSectionB = Convert.ToDecimal(textBox_KSectionB.Text);
            }
        }

        private void Save(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validate both checks the input and sets deviceA, deviceB, terminalA/B and
                // circuitNameA/B, which are read below.
                if (!Validate())
                    return;

                powerTransmissionLine.EquipmentAId = deviceA.Id;
                powerTransmissionLine.EquipmentBId = deviceB.Id;
                powerTransmissionLine.Threshold = Convert.ToDecimal(textBox_Threshold.Text);
                powerTransmissionLine.TerminalA = terminalA;
                powerTransmissionLine.TerminalB = terminalB;
                powerTransmissionLine.CurrentCircuitNameA = circuitNameA;
                powerTransmissionLine.CurrentCircuitNameB = circuitNameB;
                powerTransmissionLine.LineName = textBox_LineName.Text;
                LoadTransmissionLineSectionData();

                if (isInsertMode)
                {
                    powerlineRepository.Create(powerTransmissionLine);
                }
                else
                {
                    powerlineRepository.Update(powerTransmissionLine);
                }

                // Setting DialogResult to true tells the ShowDialog caller that the record was
                // saved.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so Close is skipped and the caller still
                // sees the failure.
                Logger.Error(string.Format("Error saving new Powerline. Reason: {0}", ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Selection snapshot written by Validate once both devices are chosen and read by Save. It
        /// is stale or null until Validate gets past the device checks.
        /// </summary>
        Equipment deviceA;
        Equipment deviceB;
        string terminalA;
        string terminalB;
        string circuitNameA;
        string circuitNameB;
        /// <summary>
        /// Returns false at the first failed check, after showing a warning and focusing the
        /// offending control. When an edited line's devices were swapped, the user is asked to
        /// confirm, and Validate then reruns itself with showReverseMessage false so the question
        /// is asked only once.
        /// </summary>
        private bool Validate(bool showReverseMessage = true)
        {
            bool isValid = false;
            string message = string.Empty;
            string title = WelreNix.Util.Properties.Resources.Transmission_Line;

            if (comboBox_DeviceA.SelectedIndex < 0)
            {
                message = WelreNix.Util.Properties.Resources.Please_define_device_A;
                ShowWarningMessageForComponent(comboBox_DeviceA, title, message);
                return isValid;
            }

            if (comboBox_DeviceB.SelectedIndex < 0)
            {
                message = WelreNix.Util.Properties.Resources.Please_define_device_B;
                ShowWarningMessageForComponent(comboBox_DeviceB, title, message);
                return isValid;

            }

            deviceA = (Equipment)comboBox_DeviceA.SelectedValue;
            deviceB = (Equipment)comboBox_DeviceB.SelectedValue;
            // Terminal keys join location, device name and typed terminal. For example, location
            // L1, name D1 and terminal T1 give "L1,D1,T1". The duplicate checks below compare
            // these whole strings.
            terminalA = string.Format("{0},{1},{2}", deviceA.Location, deviceA.Name, textBox_TerminalA.Text);
            terminalB = string.Format("{0},{1},{2}", deviceB.Location, deviceB.Name, textBox_TerminalB.Text);
            circuitNameA = textBox_CurrentCircuitNameA.Text;
            circuitNameB = textBox_CurrentCircuitNameB.Text;
            // A line cannot connect a device to itself.
            if (deviceA.Id == deviceB.Id)
            {
                message = WelreNix.Util.Properties.Resources.The_devices_are_the_same_Please_define_another_device_in_device_B;
                ShowWarningMessageForComponent(comboBox_DeviceB, title, message);
                return isValid;
            }

            // Section A is always checked, and section B only when the line has two sections.
            if (!ValidateSectionInputData(textBox_LengthSectionA, textBox_KSectionA))
                return isValid;

            if (powerlineViewModel.NumberOfSections == "2")
            {
                if (!ValidateSectionInputData(textBox_LengthSectionB, textBox_KSectionB))
                    return isValid;
            }

            if (!ValidateDecimalValue(powerlineViewModel.Threshold, textBox_Threshold.Text))
            {
                textBox_Threshold.Focus();
                return isValid;
            }

            if (string.IsNullOrWhiteSpace(textBox_TerminalA.Text))
            {
                message = WelreNix.Util.Properties.Resources.Please_define_Terminal_A;
                ShowWarningMessageForComponent(textBox_TerminalA, title, message);
                return isValid;
            }

            if (string.IsNullOrWhiteSpace(textBox_TerminalB.Text))
            {
                message = WelreNix.Util.Properties.Resources.Please_define_Terminal_B;
                ShowWarningMessageForComponent(textBox_TerminalB, title, message);
                return isValid;
            }

            if (string.IsNullOrWhiteSpace(textBox_LineName.Text))
            {
                message = WelreNix.Util.Properties.Resources.Please_define_Line_Name;
                ShowWarningMessageForComponent(textBox_LineName, title, message);
                return isValid;
            }
            // The repository returns candidate lines involving these ends. The checks below decide
            // which end or ends actually clash.
            var matchingPowerlines = powerlineRepository.VerifyIfPowerlineExists(deviceA.Id, terminalA, circuitNameA, deviceB.Id, terminalB, circuitNameB);

            var existPowerline = matchingPowerlines.Count > 0;

            // Holds the clashing record for each side key; null means no clash under that key.
            var existPowerlineDic = new Dictionary<string, Powerline>();
            existPowerlineDic.Add(sideA, null);
            existPowerlineDic.Add(sideB, null);
            existPowerlineDic.Add(bothSides, null);

            bool existPowerlineMessage = false;
            string existSide = string.Empty;
            if (existPowerline)
            {
                // An exact match on both terminals and both circuits, in either orientation (A to
                // B, or reversed), counts as the whole line already existing.
                var exists = matchingPowerlines.Find(p => (p.TerminalA == terminalA && p.CurrentCircuitNameA == circuitNameA && p.TerminalB == terminalB && p.CurrentCircuitNameB == circuitNameB) || (p.TerminalB == terminalA && p.CurrentCircuitNameB == circuitNameA && p.TerminalA == terminalB && p.CurrentCircuitNameA == circuitNameB));

                if (exists == null)
                {
                    // Otherwise, look for a line that has end A's terminal and circuit on either
                    // of its own sides, then do the same for end B.
                    exists = matchingPowerlines.Find(p => (p.TerminalA == terminalA && p.CurrentCircuitNameA == circuitNameA) || (p.TerminalB == terminalA && p.CurrentCircuitNameB == circuitNameA));
                    existPowerlineDic[sideA] = exists;

                    exists = matchingPowerlines.Find(p => (p.TerminalB == terminalB && p.CurrentCircuitNameB == circuitNameB) || (p.TerminalA == terminalB && p.CurrentCircuitNameA == circuitNameB));
                    existPowerlineDic[sideB] = exists;

                    // A side counts only when its matching record is not the one being edited, so
                    // an update that keeps its own terminals raises no clash.
                    bool sideAIsOtherRegister = existPowerlineDic[sideA] != null && powerTransmissionLine.Id != existPowerlineDic[sideA].Id;
                    bool sideBIsOtherRegister = existPowerlineDic[sideB] != null && powerTransmissionLine.Id != existPowerlineDic[sideB].Id;

                    if (sideAIsOtherRegister && sideBIsOtherRegister)
                    {
                        existSide = bothSides;
                    }
                    else
                    {
                        // If only A clashes, this gives "A". If neither side clashes, it gives an
                        // empty string, meaning the matches were the edited record itself.
                        existSide = sideAIsOtherRegister ? sideA : sideBIsOtherRegister ? sideB : string.Empty;
                    }
                }
                else
                {
                    existPowerlineDic[bothSides] = exists;
                    existSide = bothSides;
                }

                powerlineRepository.CountPowerline(deviceA.Id, terminalA, deviceB.Id, terminalB);

            }

            // When inserting, any candidate returned by the repository blocks the save.
            if (isInsertMode)
            {
                existPowerlineMessage = existPowerline;
            }
            else
            {
                // The first flag means the selection differs from the stored equipment. The second
                // means the selection is exactly the stored pair swapped. Both together mean the
                // user exchanged A and B.
                bool idsWereReversed = powerTransmissionLine.EquipmentAId != deviceA.Id || powerTransmissionLine.EquipmentBId != deviceB.Id;
                bool isOnDatabaseReversed = powerTransmissionLine.EquipmentAId == deviceB.Id && powerTransmissionLine.EquipmentBId == deviceA.Id;

                if (idsWereReversed && isOnDatabaseReversed && showReverseMessage)
                {
                    message = WelreNix.Util.Properties.Resources.The_devices_were_reversed_The_terminals_and_the_circuits_may_also_be_reversed_do_you_really_want_to_save_this_configuration;
                    // "Yes" reruns the full validation with the question suppressed. "No"
                    // short-circuits to false, so nothing is saved.
                    return powerlineViewModel.GetService<Services.IMessageBoxService>().ShowQuestionMessage(message, false) == Services.MessageBoxResult.Yes && this.Validate(false);
                }
                else
                {
                    if (existPowerline)
                    {
                        // When editing, a clash counts only when the matching record is a
                        // different line.
                        var bothSidesRegisterExists = existPowerlineDic[bothSides];
                        if (bothSidesRegisterExists != null)
                        {
                            existPowerlineMessage = !(bothSidesRegisterExists.Id == powerTransmissionLine.Id);
                        }
                        else if (existSide == bothSides)
                        {
                            // Reached only when both per-side records differ from the edited line,
                            // so this evaluates to true.
                            existPowerlineMessage = powerTransmissionLine.Id != existPowerlineDic[sideA].Id || powerTransmissionLine.Id != existPowerlineDic[sideB].Id;
                        }
                        else if (!string.IsNullOrEmpty(existSide))
                        {
                            // existSide is "A" or "B" here, which is the key of the single
                            // clashing record.
                            existPowerlineMessage = powerTransmissionLine.Id != existPowerlineDic[existSide].Id;
                        }
                    }
                }
            }

            if (existPowerlineMessage)
            {
                message = string.Format(WelreNix.Util.Properties.Resources.The_equipment_the_terminal_and_the_circuit_are_already_in_use_in_another_transmission_line, existSide);
                ShowWarningMessageForComponent(null, title, message);
                return isValid;
            }

            isValid = true;
            return isValid;
        }

        /// <summary>
        /// For side A or both, reports whether the line has terminalB on either end. For side B, it
        /// reports whether the line has terminalA on either end. Because the first branch already
        /// takes both sides, the second runs only for B, and any other value returns true.
        /// </summary>
        private bool ShowMessage(Powerline powerline, string sideTerminal)
        {
            if (sideTerminal == sideA || sideTerminal == bothSides)
            {
                return powerline.TerminalA.Equals(terminalB) || powerline.TerminalB.Equals(terminalB);
            }
            if ((sideTerminal == sideB || sideTerminal == bothSides))
            {
                return powerline.TerminalA.Equals(terminalA) || powerline.TerminalB.Equals(terminalA);
            }
            return true;
        }

        /// <summary>
        /// Length must parse and be greater than zero, while K only has to parse, so a zero or
        /// negative K passes. A non-positive length moves focus without a message, because
        /// ValidateDecimalValue reports only parse failures.
        /// </summary>
        private bool ValidateSectionInputData(TextBox lengthSection, TextBox kSection)
        {
            if (!ValidateDecimalValue(powerlineViewModel.Lengthkm, lengthSection.Text) || (Convert.ToDecimal(lengthSection.Text) <= Convert.ToDecimal(0)))
            {
                lengthSection.Focus();
                return false;
            }

            if (!ValidateDecimalValue(powerlineViewModel.K, kSection.Text))
            {
                kSection.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the message through the view model's message box service and logs it. control may
        /// be null for warnings that are not tied to one field, as with the duplicate-line warning.
        /// </summary>
        private void ShowWarningMessageForComponent(Control control, string title, string message)
        {
            powerlineViewModel.GetService<Services.IMessageBoxService>().ShowInfoMessage(message);
            Logger.Debug(message);

            if (control != null)
            {
                control.Focus();
            }
        }

        /// <summary>
        /// label names the field in the message. decimal.TryParse here uses the current culture's
        /// number format.
        /// </summary>
        private bool ValidateDecimalValue(string label, string text)
        {
            decimal number;
            bool isValid = decimal.TryParse(text, out number);
            if (!isValid)
            {
                var message = string.Format(WelreNix.Util.Properties.Resources.Value_must_be_a_decimal_number, label);
                powerlineViewModel.GetService<Services.IMessageBoxService>().ShowInfoMessage(message);
                Logger.Debug(message);
            }

            return isValid;
        }

        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false.
        /// </summary>
        private void Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The default rule for numeric boxes: any character other than a digit or a period is
            // rejected.
            Regex rx = new Regex("[^0-9.]"); // non-numeric or not a period


            TextBox textBox = sender as TextBox;
            // These text fields get the alphanumeric, hyphen and underscore rule. Every other box
            // wired to this handler keeps the numeric rule.
            if (textBox.Name == "textBox_TerminalA" ||
                textBox.Name == "textBox_TerminalB" ||
                textBox.Name == "textBox_LineName" ||
                textBox.Name == "textBox_CurrentCircuitNameA" ||
                textBox.Name == "textBox_CurrentCircuitNameB"
               )
            {
                rx = new Regex("[^a-zA-Z0-9\\-_]"); // not alphanumeric, hyphen or underscore
            }

            // For example, typing "1a" into a numeric box restores "1". Setting Text raises
            // TextChanged again, but the restored text was previously accepted or is empty, so
            // that second call only stores it.
            if (!string.IsNullOrEmpty(textBox.Text) && rx.IsMatch(textBox.Text))
            {
                textBox.Text = previousText.ContainsKey(textBox.Name) ? previousText[textBox.Name] : "";
                // Moves the caret to the end so typing continues after the restored text.
                textBox.SelectionStart = textBox.Text.Length;
                e.Handled = true;
            }
            else
            {
                previousText[textBox.Name] = textBox.Text;
            }
        }
    }
}
