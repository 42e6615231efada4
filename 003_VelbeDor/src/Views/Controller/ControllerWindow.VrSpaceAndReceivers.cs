/*
 * Handles the VR offset controls and receiver lookup for the controller window. Each step handler
 * copies the selected preset into Custom, nudges one text box, and calls Save. Save parses all
 * twelve position and rotation boxes into the offset fields, posts them as JSON to a local HTTP
 * endpoint, and writes the selection to the app configuration. ApplyPlanSelection does the same
 * post and persist for a whole preset through SetCurrentProgramme, PostPoseSettings and
 * PersistPlanSelection. The receiver helpers share the lazily filled _deviceModels list and decide
 * which connected entries count as primary, as pairing partners, and which panel is shown.
 */
using AutoUpdaterDotNET;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using VelbeDor.Models;
using VelbeDor.Services;
using VelbeDor.Views;
using static System.Windows.Forms.DataFormats;
using static VelbeDor.Models.DeviceModel;
using SystemColors = System.Windows.SystemColors;
using TextBox = System.Windows.Controls.TextBox;

namespace VelbeDor.Views.Controller
{
    public partial class ControllerWindow : Window
    {
        /// <summary>
        /// Raises the right Z position box by 0.01 and marks the layout as custom. The active
        /// preset is first copied into Custom so the other values start from it, and the new Z is
        /// stored at Custom[2]. Save then pushes every box to the offsets, and the selector moves
        /// to index 4. Example: a box at "0.15" becomes "0.16" and Custom[2] becomes 0.16.
        /// </summary>
        private void OnRZPos_Max(object sender, RoutedEventArgs e)
        {
            // Sets this thread's culture to en-US so the culture-sensitive TryParse below reads a
            // dot as the decimal separator. The change stays on the thread after the handler
            // returns.
            CultureInfo enUS = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = enUS;
            Thread.CurrentThread.CurrentUICulture = enUS;
            // Overwrites Custom entry by entry with the selected preset. When index 4 or any other
            // value is selected, no case matches and Custom keeps its values. The loop runs to
            // Custom.Count, so each preset list must be at least that long.
            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }
            // If the box does not parse, the handler stops here, but Custom has already been
            // replaced by the preset and nothing is saved.
            if (Single.TryParse(RZPos.Text, out float Z))
            {
                // Float addition can leave a tail such as 0.16000001. The F2 format below rounds
                // it for display, while Custom[2] keeps the unrounded float.
                Z = Z + 0.01f;
                // Written with the invariant culture, which is also what Save parses with, so the
                // text round-trips.
                RZPos.Text = Z.ToString("F2", CultureInfo.InvariantCulture);
                Custom[2] = Z;
                // Save reads the text boxes rather than Custom, so the box must be updated before
                // this call. Save also reads PlanSelection.SelectedIndex at call time, which still
                // holds the previous index because the switch to 4 comes on the next line.
                Save();
                // Index 4 is the custom entry, matching the 4 => Custom arm in ApplyPlanSelection.
                PlanSelection.SelectedIndex = 4;
            }
        }
        /// <summary>
        /// Lowers the right Z position by 0.01 into Custom[2], in the same order as OnRZPos_Max.
        /// Example: "0.15" becomes "0.14".
        /// </summary>
        private void OnRZPos_Min(object sender, RoutedEventArgs e)
        {
            CultureInfo enUS = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = enUS;
            Thread.CurrentThread.CurrentUICulture = enUS;
            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }
            if (Single.TryParse(RZPos.Text, out float Z))
            {
                // There is no lower bound, so "0.00" becomes "-0.01".
                Z = Z - 0.01f;
                RZPos.Text = Z.ToString("F2", CultureInfo.InvariantCulture);
                Custom[2] = Z;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }
        /// <summary>
        /// Raises the right X rotation box by one degree and stores it at Custom[3], following the
        /// same copy-preset, save and switch-to-custom order. Example: "10.00" becomes "11.00".
        /// </summary>
        private void OnRXDeg_Max(object sender, RoutedEventArgs e)
        {
            CultureInfo enUS = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = enUS;
            Thread.CurrentThread.CurrentUICulture = enUS;
            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }
            if (Single.TryParse(RXDeg.Text, out Single Z))
            {
                // The value does not wrap, so 359 becomes 360 and keeps growing.
                Z = (Single)(Z + 1);
                RXDeg.Text = Z.ToString("F2", CultureInfo.InvariantCulture);
                Custom[3] = Z;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }
        /// <summary>
        /// Lowers the right X rotation by one degree into Custom[3]. With no clamp, "0.00" becomes
        /// "-1.00".
        /// </summary>
        private void OnRXDeg_Min(object sender, RoutedEventArgs e)
        {
            CultureInfo enUS = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = enUS;
            Thread.CurrentThread.CurrentUICulture = enUS;
            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }
            if (Single.TryParse(RXDeg.Text, out Single Z))
            {
                Z = (Single)(Z - 1);
                RXDeg.Text = Z.ToString("F2", CultureInfo.InvariantCulture);
                Custom[3] = Z;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }
        /// <summary>
        /// Raises the right Y rotation by one degree into Custom[4]. This box shows the opposite
        /// sign of Right_y_offset_degrees, because Save negates the value when storing it.
        /// </summary>
        private void OnRYDeg_Max(object sender, RoutedEventArgs e)
        {
            CultureInfo enUS = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = enUS;
            Thread.CurrentThread.CurrentUICulture = enUS;
            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }
            if (Single.TryParse(RYDeg.Text, out Single Z))
            {
                Z = (Single)(Z + 1);
                RYDeg.Text = Z.ToString("F2", CultureInfo.InvariantCulture);
                Custom[4] = Z;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }
        /// <summary>
        /// Lowers the right Y rotation by one degree into Custom[4]. Example: "5.00" becomes
        /// "4.00", which Save then stores as Right_y_offset_degrees = -4.
        /// </summary>
        private void OnRYDeg_Min(object sender, RoutedEventArgs e)
        {
            CultureInfo enUS = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = enUS;
            Thread.CurrentThread.CurrentUICulture = enUS;
            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }
            if (Single.TryParse(RYDeg.Text, out Single Z))
            {
                Z = (Single)(Z - 1);
                RYDeg.Text = Z.ToString("F2", CultureInfo.InvariantCulture);
                Custom[4] = Z;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }
        /// <summary>
        /// Raises the right Z rotation by one degree into Custom[5], with no upper bound or wrap.
        /// </summary>
        private void OnRZDeg_Max(object sender, RoutedEventArgs e)
        {
            CultureInfo enUS = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = enUS;
            Thread.CurrentThread.CurrentUICulture = enUS;
            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }
            if (Single.TryParse(RZDeg.Text, out Single Z))
            {
                Z = (Single)(Z + 1);
                RZDeg.Text = Z.ToString("F2", CultureInfo.InvariantCulture);
                Custom[5] = Z;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }
        /// <summary>
        /// Lowers the right Z rotation by one degree into Custom[5], with no lower bound.
        /// </summary>
        private void OnRZDeg_Min(object sender, RoutedEventArgs e)
        {
            CultureInfo enUS = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = enUS;
            Thread.CurrentThread.CurrentUICulture = enUS;
            for (int i = 0; i < Custom.Count; i++)
            {
                switch (PlanSelection.SelectedIndex)
                {
                    case 0:
                        Custom[i] = VivePlan[i];
                        break;
                    case 1:
                        Custom[i] = TundraPlan[i];
                        break;
                    case 2:
                        Custom[i] = QuestPlan[i];
                        break;
                    case 3:
                        Custom[i] = UTKPlan[i];
                        break;
                }
            }
            if (Single.TryParse(RZDeg.Text, out Single Z))
            {
                Z = (Single)(Z - 1);
                RZDeg.Text = Z.ToString("F2", CultureInfo.InvariantCulture);
                Custom[5] = Z;
                Save();
                PlanSelection.SelectedIndex = 4;
            }
        }
        /// <summary>
        /// Copies all twelve pose boxes into the offset fields, posts them to the local settings
        /// endpoint, and on success writes the selection to the configuration. A box that fails to
        /// parse is overwritten with its field's current value, so the bad text is discarded and
        /// the box matches the field again. Example: LXPos holding "abc" while
        /// Left_x_offset_position is 0.2 is reset to "0.20".
        /// </summary>
        private void Save()
        {
            // Invariant parsing with NumberStyles.Float accepts a leading sign, surrounding
            // spaces, an exponent and a dot decimal, but no thousands separator.
            if (Single.TryParse(RXPos.Text, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out float rightXPos))
                this.Right_x_offset_position = rightXPos;
            else
                RXPos.Text = Right_x_offset_position.ToString("F2", CultureInfo.InvariantCulture);
            if (Single.TryParse(RYPos.Text, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out float rightYPos))
                this.Right_y_offset_position = rightYPos;
            else
                RYPos.Text = Right_y_offset_position.ToString("F2", CultureInfo.InvariantCulture);
            // Z is stored negated, so the box shows the opposite sign of Right_z_offset_position;
            // on parse failure the box is refilled with the stored value negated back.
            if (Single.TryParse(RZPos.Text, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out float rightZPos))
                this.Right_z_offset_position = -rightZPos;
            else
                RZPos.Text = (-Right_z_offset_position).ToString("F2", CultureInfo.InvariantCulture);
            if (Single.TryParse(RXDeg.Text, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out float rightXDeg))
                this.Right_x_offset_degrees = rightXDeg;
            else
                RXDeg.Text = Right_x_offset_degrees.ToString("F2", CultureInfo.InvariantCulture);
            // Y rotation is stored negated, like Z position. A box value of 5 sets
            // Right_y_offset_degrees to -5, and the fallback shows the field negated back.
            if (Single.TryParse(RYDeg.Text, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out float rightYDeg))
                this.Right_y_offset_degrees = -rightYDeg;
            else
                RYDeg.Text = (-Right_y_offset_degrees).ToString("F2", CultureInfo.InvariantCulture);
            if (Single.TryParse(RZDeg.Text, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out float rightZDeg))
                this.Right_z_offset_degrees = rightZDeg;
            else
                RZDeg.Text = Right_z_offset_degrees.ToString("F2", CultureInfo.InvariantCulture);
            // The left side follows the same pattern, with Z position and Y rotation negated.
            if (Single.TryParse(LXPos.Text, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out float leftXPos))
                this.Left_x_offset_position = leftXPos;
            else
                LXPos.Text = Left_x_offset_position.ToString("F2", CultureInfo.InvariantCulture);
            if (Single.TryParse(LYPos.Text, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out float leftYPos))
                this.Left_y_offset_position = leftYPos;
            else
                LYPos.Text = Left_y_offset_position.ToString("F2", CultureInfo.InvariantCulture);
            if (Single.TryParse(LZPos.Text, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out float leftZPos))
                this.Left_z_offset_position = -leftZPos;
            else
                LZPos.Text = (-Left_z_offset_position).ToString("F2", CultureInfo.InvariantCulture);
            if (Single.TryParse(LXDeg.Text, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out float leftXDeg))
                this.Left_x_offset_degrees = leftXDeg;
            else
                LXDeg.Text = Left_x_offset_degrees.ToString("F2", CultureInfo.InvariantCulture);
            if (Single.TryParse(LYDeg.Text, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out float leftYDeg))
                this.Left_y_offset_degrees = -leftYDeg;
            else
                LYDeg.Text = (-Left_y_offset_degrees).ToString("F2", CultureInfo.InvariantCulture);
            if (Single.TryParse(LZDeg.Text, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out float leftZDeg))
                this.Left_z_offset_degrees = leftZDeg;
            else
                LZDeg.Text = Left_z_offset_degrees.ToString("F2", CultureInfo.InvariantCulture);

            try
            {
                // Payload keys prefixed offset_r_ carry the Left_* fields and keys prefixed
                // offset_l_ carry the Right_* fields. PostPoseSettings builds the same object, so
                // a change here needs the matching change there.
                var jsonData = JsonConvert.SerializeObject(new
                {
                    post_massage_type = new
                    {
                        enable = true
                    },
                    post_massage_data = new
                    {
                        offset_r_x_degrees = Left_x_offset_degrees,
                        offset_r_x_position = Left_x_offset_position,
                        offset_r_y_degrees = Left_y_offset_degrees,
                        offset_r_y_position = Left_y_offset_position,
                        offset_r_z_degrees = Left_z_offset_degrees,
                        offset_r_z_position = Left_z_offset_position,
                        offset_l_x_degrees = Right_x_offset_degrees,
                        offset_l_x_position = Right_x_offset_position,
                        offset_l_y_degrees = Right_y_offset_degrees,
                        offset_l_y_position = Right_y_offset_position,
                        offset_l_z_degrees = Right_z_offset_degrees,
                        offset_l_z_position = Right_z_offset_position
                    }
                });
                // Posts to a fixed loopback address and port, the same target PostPoseSettings
                // uses.
                HttpRequestHelper.Post("http://127.0.0.1:53060/udcap_settings", jsonData);
            }
            catch (Exception)
            {
                // If serializing or posting throws, Save returns before touching the
                // configuration. The offset fields are then updated in memory, but the selection
                // and custom values are not persisted.
                return;
            }
            var config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Records the selector index as it is at this moment, whatever the caller sets
            // afterwards.
            config.AppSettings.Settings["VRSpaceSelectedIndex"].Value = PlanSelection.SelectedIndex.ToString();
            if (PlanSelection.SelectedIndex == 4)
            {
                // Builds twelve F2 values in this order: right position X, Y, Z, right rotation X,
                // Y, Z, then the same for the left side. Each value is followed by a comma, so the
                // string ends with one. Z position and Y rotation are negated back so the string
                // matches the boxes; for example, Right_z_offset_position = -0.16 is written as
                // "0.16".
                string valueStr =
                    Right_x_offset_position.ToString("F2", CultureInfo.InvariantCulture) + "," +
                    Right_y_offset_position.ToString("F2", CultureInfo.InvariantCulture) + "," +
                    (-Right_z_offset_position).ToString("F2", CultureInfo.InvariantCulture) + "," +
                    Right_x_offset_degrees.ToString("F2", CultureInfo.InvariantCulture) + "," +
                    (-Right_y_offset_degrees).ToString("F2", CultureInfo.InvariantCulture) + "," +
                    Right_z_offset_degrees.ToString("F2", CultureInfo.InvariantCulture) + "," +
                    Left_x_offset_position.ToString("F2", CultureInfo.InvariantCulture) + "," +
                    Left_y_offset_position.ToString("F2", CultureInfo.InvariantCulture) + "," +
                    (-Left_z_offset_position).ToString("F2", CultureInfo.InvariantCulture) + "," +
                    Left_x_offset_degrees.ToString("F2", CultureInfo.InvariantCulture) + "," +
                    (-Left_y_offset_degrees).ToString("F2", CultureInfo.InvariantCulture) + "," +
                    Left_z_offset_degrees.ToString("F2", CultureInfo.InvariantCulture) + ",";
                config.AppSettings.Settings["VRSpaceCustomValueStr"].Value = valueStr;
                config.AppSettings.Settings["VRSpaceCustom"].Value = "true";
            }
            else
            {
                // For presets only the flag is cleared; any earlier VRSpaceCustomValueStr stays in
                // the file.
                config.AppSettings.Settings["VRSpaceCustom"].Value = "false";
            }
            // Nothing reaches the configuration file until this call.
            config.Save();
        }

        /// <summary>
        /// Activates the plan for a selector index: it picks the list, passes it to
        /// SetCurrentProgramme, then posts and persists. PostPoseSettings and PersistPlanSelection
        /// read the offset fields rather than the list, so SetCurrentProgramme must run first for
        /// any change it makes to reach them.
        /// </summary>
        private void ApplyPlanSelection(int selectionIndex)
        {
            // Indices outside 0 to 4, including -1 from a selector with nothing chosen, fall back
            // to Custom.
            List<float> plan = selectionIndex switch
            {
                0 => VivePlan,
                1 => TundraPlan,
                2 => QuestPlan,
                3 => UTKPlan,
                4 => Custom,
                _ => Custom
            };

            SetCurrentProgramme(plan);
            PostPoseSettings();
            PersistPlanSelection(selectionIndex, plan);
        }

        /// <summary>
        /// Sends the same payload as Save to the same endpoint but swallows any failure, so
        /// ApplyPlanSelection still persists the selection when the endpoint is unreachable.
        /// </summary>
        private void PostPoseSettings()
        {
            try
            {
                var jsonData = JsonConvert.SerializeObject(new
                {
                    post_massage_type = new
                    {
                        enable = true
                    },
                    post_massage_data = new
                    {
                        offset_r_x_degrees = Left_x_offset_degrees,
                        offset_r_x_position = Left_x_offset_position,
                        offset_r_y_degrees = Left_y_offset_degrees,
                        offset_r_y_position = Left_y_offset_position,
                        offset_r_z_degrees = Left_z_offset_degrees,
                        offset_r_z_position = Left_z_offset_position,
                        offset_l_x_degrees = Right_x_offset_degrees,
                        offset_l_x_position = Right_x_offset_position,
                        offset_l_y_degrees = Right_y_offset_degrees,
                        offset_l_y_position = Right_y_offset_position,
                        offset_l_z_degrees = Right_z_offset_degrees,
                        offset_l_z_position = Right_z_offset_position
                    }
                });
                HttpRequestHelper.Post("http://127.0.0.1:53060/udcap_settings", jsonData);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the selector index and, for index 4, the twelve custom values to the
        /// configuration. It uses the same string layout and sign flips as Save, so either path
        /// produces the same stored value.
        /// </summary>
        private void PersistPlanSelection(int selectionIndex, List<float> plan)
        {
            var config = AppConfigStore.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings["VRSpaceSelectedIndex"].Value = selectionIndex.ToString();
            // For presets only VRSpaceCustom is set to "false"; any earlier custom value string is
            // left in place.
            if (selectionIndex == 4)
            {
                string valueStr =
                    Right_x_offset_position.ToString("F2", CultureInfo.InvariantCulture) + "," +
                    Right_y_offset_position.ToString("F2", CultureInfo.InvariantCulture) + "," +
                    (-Right_z_offset_position).ToString("F2", CultureInfo.InvariantCulture) + "," +
                    Right_x_offset_degrees.ToString("F2", CultureInfo.InvariantCulture) + "," +
                    (-Right_y_offset_degrees).ToString("F2", CultureInfo.InvariantCulture) + "," +
                    Right_z_offset_degrees.ToString("F2", CultureInfo.InvariantCulture) + "," +
                    Left_x_offset_position.ToString("F2", CultureInfo.InvariantCulture) + "," +
                    Left_y_offset_position.ToString("F2", CultureInfo.InvariantCulture) + "," +
                    (-Left_z_offset_position).ToString("F2", CultureInfo.InvariantCulture) + "," +
                    Left_x_offset_degrees.ToString("F2", CultureInfo.InvariantCulture) + "," +
                    (-Left_y_offset_degrees).ToString("F2", CultureInfo.InvariantCulture) + "," +
                    Left_z_offset_degrees.ToString("F2", CultureInfo.InvariantCulture) + ",";
                config.AppSettings.Settings["VRSpaceCustomValueStr"].Value = valueStr;
                config.AppSettings.Settings["VRSpaceCustom"].Value = "true";
            }
            else
            {
                config.AppSettings.Settings["VRSpaceCustom"].Value = "false";
            }
            config.Save();
        }

        /// <summary>
        /// Applies the plan named by SelectionIndex through SetCurrentProgramme only. Unlike
        /// ApplyPlanSelection, it neither posts nor persists, and an index outside 0 to 4 changes
        /// nothing.
        /// </summary>
        private void VRSetting_InitialData()
        {
            switch (SelectionIndex)
            {
                case 0:
                    SetCurrentProgramme(VivePlan);
                    break;
                case 1:
                    SetCurrentProgramme(TundraPlan);
                    break;
                case 2:
                    SetCurrentProgramme(QuestPlan);
                    break;
                case 3:
                    SetCurrentProgramme(UTKPlan);
                    break;
                case 4:
                    SetCurrentProgramme(Custom);
                    break;
            }
        }

        /// <summary>
        /// Removes every NUL character, not only trailing padding, then trims whitespace; null
        /// becomes empty. Example: " AB12\0\0" yields "AB12".
        /// </summary>
        private static string NormalizeGloveSerialNum(string serialNum)
        {
            return serialNum?.Replace("\0", string.Empty).Trim() ?? string.Empty;
        }

        /// <summary>
        /// Builds the label from the last seven characters of the normalized serial with a UDST
        /// prefix, or from the whole serial when it is shorter. Example: "1234567890" gives
        /// "UDST4567890" and "123" gives "UDST123". A null or empty serial returns an empty string
        /// without the prefix.
        /// </summary>
        private static string BuildGloveDisplayId(string serialNum)
        {
            string sn = NormalizeGloveSerialNum(serialNum);
            if (string.IsNullOrEmpty(sn))
            {
                return string.Empty;
            }

            // Min keeps the Substring range valid for serials shorter than seven characters.
            int showLen = Math.Min(7, sn.Length);
            string tail = sn.Substring(sn.Length - showLen, showLen);
            return $"UDST{tail}";
        }

        /// <summary>
        /// Returns the normalized dongle serial as it is, without the prefix or truncation used for
        /// gloves. A null model gives an empty string.
        /// </summary>
        private static string BuildReceiverDisplayId(DeviceModel deviceModel)
        {
            if (deviceModel == null)
            {
                return string.Empty;
            }

            return NormalizeGloveSerialNum(deviceModel.DongleSerialNum);
        }

        /// <summary>
        /// Returns the index of the AdapterConnected entry with the latest LastScanTime, or -1 when
        /// the list is unavailable or no entry is connected. Example: if entries 0 and 2 are
        /// connected and entry 2 was scanned later, the result is 2. Equal times keep the lower
        /// index because the comparison is strict.
        /// </summary>
        private int GetPrimaryReceiverIndex()
        {
            // Fills the shared _deviceModels field only while it is null, so later calls reuse the
            // same list reference. If _DeviceManager is not a DeviceManager, the cast yields null
            // and the method returns -1.
            _deviceModels ??= (_DeviceManager as DeviceManager)?.GetDevices();
            if (_deviceModels == null)
            {
                return -1;
            }

            int idx = -1;
            DateTime latestScanTime = DateTime.MinValue;
            for (int i = 0; i < _deviceModels.Count; i++)
            {
                var candidate = _deviceModels[i];
                if (candidate == null || candidate.ConnectStatus != DeviceConnectStatus.AdapterConnected)
                {
                    continue;
                }

                // The idx < 0 test lets the first connected entry win even when its LastScanTime
                // equals DateTime.MinValue.
                if (idx < 0 || candidate.LastScanTime > latestScanTime)
                {
                    idx = i;
                    latestScanTime = candidate.LastScanTime;
                }
            }

            return idx;
        }

        /// <summary>
        /// Prefers entry 0 whenever it is connected, regardless of scan times; otherwise it makes
        /// the same choice as GetPrimaryReceiverIndex. A null or empty list returns -1.
        /// </summary>
        private int GetOneToTwoReceiverUpdateIndex()
        {
            _deviceModels ??= (_DeviceManager as DeviceManager)?.GetDevices();
            if (_deviceModels == null || _deviceModels.Count == 0)
            {
                return -1;
            }

            // A null first entry compares as not connected, so the fallback runs.
            if (_deviceModels[0]?.ConnectStatus == DeviceConnectStatus.AdapterConnected)
            {
                return 0;
            }

            return GetPrimaryReceiverIndex();
        }

        /// <summary>
        /// Returns null when no entry is connected. A non-negative index from
        /// GetPrimaryReceiverIndex is only produced after _deviceModels is set, so the lookup stays
        /// in range.
        /// </summary>
        private DeviceModel GetPrimaryReceiverDevice()
        {
            int idx = GetPrimaryReceiverIndex();
            return idx >= 0 ? _deviceModels[idx] : null;
        }

        /// <summary>
        /// Treats entry 0 as left and entry 1 as right, and returns true only when both are
        /// connected. With two or more entries the out parameters hold those entries even when
        /// false is returned, so callers must check the result first. With fewer than two entries
        /// both stay null.
        /// </summary>
        private bool TryGetOneToTwoPairingDevices(out DeviceModel leftDeviceModel, out DeviceModel rightDeviceModel)
        {
            leftDeviceModel = null;
            rightDeviceModel = null;

            _deviceModels ??= (_DeviceManager as DeviceManager)?.GetDevices();
            if (_deviceModels == null || _deviceModels.Count < 2)
            {
                return false;
            }

            leftDeviceModel = _deviceModels[0];
            rightDeviceModel = _deviceModels[1];
            return leftDeviceModel?.ConnectStatus == DeviceConnectStatus.AdapterConnected
                && rightDeviceModel?.ConnectStatus == DeviceConnectStatus.AdapterConnected;
        }

        /// <summary>
        /// Gives the same result and outputs as TryGetOneToTwoPairingDevices.
        /// </summary>
        private bool CanStartOneToTwoPairing(out DeviceModel leftDeviceModel, out DeviceModel rightDeviceModel)
        {
            leftDeviceModel = null;
            rightDeviceModel = null;

            return TryGetOneToTwoPairingDevices(out leftDeviceModel, out rightDeviceModel);
        }

        /// <summary>
        /// Copies text, foreground and visibility from source to target; the same Brush reference
        /// ends up on both.
        /// </summary>
        private void CopyTextBlockState(System.Windows.Controls.TextBlock source, System.Windows.Controls.TextBlock target)
        {
            target.Text = source.Text;
            target.Foreground = source.Foreground;
            target.Visibility = source.Visibility;
        }

        /// <summary>
        /// Copies the image source and visibility; the same ImageSource object ends up on both
        /// controls.
        /// </summary>
        private void CopyImageState(System.Windows.Controls.Image source, System.Windows.Controls.Image target)
        {
            target.Source = source.Source;
            target.Visibility = source.Visibility;
        }

        /// <summary>
        /// Copies only the enabled state and visibility; content and click handling on the target
        /// are left unchanged.
        /// </summary>
        private void CopyButtonState(System.Windows.Controls.Button source, System.Windows.Controls.Button target)
        {
            target.IsEnabled = source.IsEnabled;
            target.Visibility = source.Visibility;
        }

        /// <summary>
        /// Does nothing while either panel is null; otherwise it shows exactly one of the two.
        /// Calling it may fill the _deviceModels field through GetPrimaryReceiverIndex.
        /// </summary>
        private void UpdateReceiverPanelVisibility()
        {
            if (Panel_1to1 == null || Panel_1to2 == null)
            {
                return;
            }

            bool useOneToOnePanel = true;

            int receiverIndex = GetPrimaryReceiverIndex();
            if (receiverIndex >= 0)
            {
                // The 1-to-2 panel is shown only when a connected receiver exists and the receiver
                // type is OneToTwo. With no receiver, or a null manager, the 1-to-1 panel stays
                // visible.
                useOneToOnePanel = _DeviceManager?.ReceiverType != ReceiverType.OneToTwo;
            }

            // Collapsed rather than Hidden, so the inactive panel takes no layout space.
            Panel_1to1.Visibility = useOneToOnePanel ? Visibility.Visible : Visibility.Collapsed;
            Panel_1to2.Visibility = useOneToOnePanel ? Visibility.Collapsed : Visibility.Visible;
        }

    }
}
