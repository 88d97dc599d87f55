using Mivotra.Config.ConfigManager;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        #region Visual script

        /// <summary>
        /// if ENABLE_STREAMING_I13 is checked, restore M_ADDRESS_I13 to the device's value and
        /// make M_ADDRESS_I13, M_PORT_I13 and CONF_VIDEO_ENC_STREAMING_I13 editable;
        /// otherwise set M_ADDRESS_I13 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I13
        /// and make the three read-only
        /// </summary>
        private void HK_AC7BC2325530A813D519C50B81FF7D807D36A7B4__OnGuiAction()
        {   
            // isChecked holds the negation of ConvertToBool(this.Value), so it is true when the
            // value converts to false. The same flag becomes the readonly attribute below, so a
            // false value locks the fields and a true value unlocks them.
            bool isChecked = !this.ConvertToBool(this.Value);

            if (!isChecked)
            {
                this.Set(this.GetResponse("M_ADDRESS_I13"),
                    new string[] { "M_ADDRESS_I13"});
            }
            else
            {
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I13"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I13"});
            }

            // Only the checkbox's own changed mark is reset. This runs after the dependent Set
            // calls above, whichever branch ran.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I13" });


            // bool.ToString gives "True" or "False". "True" makes M_ADDRESS_I13, M_PORT_I13 and
            // the flag read-only, so the lock state always follows isChecked.
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I13", "M_PORT_I13", "CONF_VIDEO_ENC_STREAMING_I13"});

            // The $buttonset entry is enabled on every click, in both branches.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I14 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I14 is not checked
        /// disable M_ADDRESS_I14 and CONF_VIDEO_ENC_STREAMING_I14
        /// </summary>
        private void HK_527CBD11C12CD99C8C49BE01762EE66B83D2B054__OnValuesReceived()
        {
            // When MultipleValue reports true for M_ADDRESS_I14, the handler returns before
            // touching the checkbox or the read-only state, so both keep what they had.
            if (this.MultipleValue("M_ADDRESS_I14"))
            {
                return;
            }
            bool isZeroAddress = (this.Get("M_ADDRESS_I14") == "0.0.0.0");

            // The checkbox is the inverse of the zero test: a zero address leaves it unchecked,
            // and any other address checks it.
            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I14" });

            // Same attribute and field trio as the click handler, so a received zero address and a
            // cleared click end in the same locked state.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I14", "M_PORT_I14", "CONF_VIDEO_ENC_STREAMING_I14" });
        }

        /// <summary>
        /// if ENABLE_STREAMING_I14 is checked, restore M_ADDRESS_I14 to the device's value and
        /// make M_ADDRESS_I14, M_PORT_I14 and CONF_VIDEO_ENC_STREAMING_I14 editable;
        /// otherwise set M_ADDRESS_I14 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I14
        /// and make the three read-only
        /// </summary>
        private void HK_8186247DEE970B393235EE5975030DAAD8C2FF89__OnGuiAction()
        {   
            // Negated conversion: if this.Value converts to true, isChecked is false, which
            // selects the restore branch and later writes readonly "False".
            bool isChecked = !this.ConvertToBool(this.Value);

            // Restore path: the response value for M_ADDRESS_I14 overwrites whatever the field
            // holds now, including a zero address written by an earlier click.
            if (!isChecked)
            {
                this.Set(this.GetResponse("M_ADDRESS_I14"),
                    new string[] { "M_ADDRESS_I14"});
            }
            else
            {
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I14"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I14"});
            }

            // The checkbox itself is marked unchanged, while the address and flag written above
            // are left as they are.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I14" });


            // The attribute value is the string form of isChecked; for example, this.Value false
            // gives isChecked true and readonly "True".
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I14", "M_PORT_I14", "CONF_VIDEO_ENC_STREAMING_I14"});

            // Runs unconditionally at the end of every click.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I15 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I15 is not checked
        /// disable M_ADDRESS_I15 and CONF_VIDEO_ENC_STREAMING_I15
        /// </summary>
        private void HK_5EFB800BEEED25E15EA6592A833C5038219CBB5B__OnValuesReceived()
        {
            // Early exit on MultipleValue leaves ENABLE_STREAMING_I15 and the readonly attribute
            // untouched.
            if (this.MultipleValue("M_ADDRESS_I15"))
            {
                return;
            }
            // Only this exact text counts as streaming off; every other string, whatever its
            // format, counts as on.
            bool isZeroAddress = (this.Get("M_ADDRESS_I15") == "0.0.0.0");

            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I15" });

            // "True" when the address is zero, "False" otherwise, applied to the address, port and
            // flag of input 15.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I15", "M_PORT_I15", "CONF_VIDEO_ENC_STREAMING_I15" });
        }

        /// <summary>
        /// if ENABLE_STREAMING_I15 is checked, restore M_ADDRESS_I15 to the device's value and
        /// make M_ADDRESS_I15, M_PORT_I15 and CONF_VIDEO_ENC_STREAMING_I15 editable;
        /// otherwise set M_ADDRESS_I15 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I15
        /// and make the three read-only
        /// </summary>
        private void HK_6AD7A81A0C4DE9CFA5208EF543B0B66F519C0F70__OnGuiAction()
        {   
            // isChecked is true exactly when the converted value is false; the name reads the
            // other way round from its contents.
            bool isChecked = !this.ConvertToBool(this.Value);

            if (!isChecked)
            {
                this.Set(this.GetResponse("M_ADDRESS_I15"),
                    new string[] { "M_ADDRESS_I15"});
            }
            else
            {
                // Both the address and the per-input flag are reset here, so nothing stays set for
                // a locked input.
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I15"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I15"});
            }

            // Runs after the address and flag are written, in both branches.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I15" });


            // The same three fields are locked or unlocked as in the receive handler for I15.
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I15", "M_PORT_I15", "CONF_VIDEO_ENC_STREAMING_I15"});

            // Enabled whether the box was checked or cleared.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I16 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I16 is not checked
        /// disable M_ADDRESS_I16 and CONF_VIDEO_ENC_STREAMING_I16
        /// </summary>
        private void HK_845DA8D93FF3FD40143E041ADFA1827399E507EB__OnValuesReceived()
        {
            // Returns at once for a multiple value, so this method changes nothing in that case.
            if (this.MultipleValue("M_ADDRESS_I16"))
            {
                return;
            }
            bool isZeroAddress = (this.Get("M_ADDRESS_I16") == "0.0.0.0");

            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I16" });

            // readonly becomes "False" for any non-zero address, so port and flag can be edited as
            // well as the address.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I16", "M_PORT_I16", "CONF_VIDEO_ENC_STREAMING_I16" });
        }

        /// <summary>
        /// if ENABLE_STREAMING_I16 is checked, restore M_ADDRESS_I16 to the device's value and
        /// make M_ADDRESS_I16, M_PORT_I16 and CONF_VIDEO_ENC_STREAMING_I16 editable;
        /// otherwise set M_ADDRESS_I16 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I16
        /// and make the three read-only
        /// </summary>
        private void HK_BEFF14844BE29F19BC6990B414B14A33767B6B4B__OnGuiAction()
        {   
            // Converted value true gives isChecked false, which selects the restore branch and the
            // readonly "False" path.
            bool isChecked = !this.ConvertToBool(this.Value);

            if (!isChecked)
            {
                // The address is put back from the response value for M_ADDRESS_I16.
                this.Set(this.GetResponse("M_ADDRESS_I16"),
                    new string[] { "M_ADDRESS_I16"});
            }
            else
            {
                // The zero address and a false flag are written as a pair.
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I16"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I16"});
            }

            // The checkbox's changed mark is cleared after the dependent fields are set.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I16" });


            // readonly follows isChecked directly, as "True" or "False".
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I16", "M_PORT_I16", "CONF_VIDEO_ENC_STREAMING_I16"});

            // The button set is enabled at the end of every click.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// Spreads bits 16 to 31 of CONF_VIDEO_ENC_STREAMING into the flags for inputs 17 to 32,
        /// one bit per input.
        /// </summary>
        private void HK_2E0CF91115040429608FEC41973D2E7B2EE52604__OnValuesReceived()
        {
            // The int from GetInt is reinterpreted as uint, so a negative value such as
            // -2147483648 becomes 0x80000000 and marks only input 32 as streaming.
            uint encVal = (uint)this.GetInt("CONF_VIDEO_ENC_STREAMING");
            for (int i = 17; i <= 32; i++)
            {
                // Input i uses bit i-1: input 17 maps to bit 16 (0x00010000) and input 32 to bit
                // 31 (0x80000000). Shifting 1u keeps bit 31 inside the unsigned range.
                int offset = i-1;
                uint val = (1u << offset);
                // Masking and then shifting down leaves 0 or 1. For encVal 0x00030000 this gives
                // true for inputs 17 and 18 and false for 19 to 32.
                bool isStream = ((encVal & val) >> offset) == 1;
                string path = string.Format("CONF_VIDEO_ENC_STREAMING_I{0}", i);

                // Inputs whose flag does not exist are skipped, so their bits are read here but go
                // nowhere.
                if (this.Exists(path))
                {
                    this.Set(isStream, path);
                }
            }
        }

        /// <summary>
        /// Writes the flags for inputs 17 to 32 back into the mask. It starts from the mask as
        /// currently held, so bits 0 to 15 and the bits of inputs without a flag keep their value.
        /// </summary>
        private void HK_9E3048A4D5B4A1565059AED93782EDB835CC9041__OnSave()
        {
            // Reading the current mask first is what preserves every bit the loop does not touch.
            uint encVal = (uint)this.GetInt("CONF_VIDEO_ENC_STREAMING");
            for (int i = 17; i <= 32; i++)
            {
                string path = string.Format("CONF_VIDEO_ENC_STREAMING_I{0}", i);

                // Only inputs whose flag exists change their bit; all others pass through
                // unchanged.
                if (this.Exists(path))
                {
                    // Same mapping as the receive loop: input i owns bit i-1.
                    uint val = (1u << (i-1));
                    bool isStream = this.GetBool(path);

                    // A set flag ORs the bit in and a cleared flag ANDs it out; the &
                    // uint.MaxValue leaves ~val unchanged. Example: encVal 0x00000005 with I17
                    // true and I18 false gives 0x00010005.
                    if (isStream)
                        encVal |= val;
                    else
                        encVal &= ~val & uint.MaxValue;
                }
            }
            // The mask is written back as uint. For inputs 17 and up, a click that clears the
            // checkbox also clears the flag, and that removes the input's bit here.
            this.Set(encVal, "CONF_VIDEO_ENC_STREAMING");
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I17 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I17 is not checked
        /// disable M_ADDRESS_I17 and CONF_VIDEO_ENC_STREAMING_I17
        /// </summary>
        private void HK_C84D5C375F9CAEC7108510F9730D289BFB1EBBB5__OnValuesReceived()
        {
            // If MultipleValue reports true for the address of input 17, the checkbox and the
            // locks stay as they are.
            if (this.MultipleValue("M_ADDRESS_I17"))
            {
                return;
            }
            bool isZeroAddress = (this.Get("M_ADDRESS_I17") == "0.0.0.0");

            // The checkbox is set from the address alone. The bitmask receive handler sets the
            // separate CONF_VIDEO_ENC_STREAMING_I17 flag.
            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I17" });

            // A zero address locks the address, port and flag, so the flag cannot be checked while
            // the address is zero.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I17", "M_PORT_I17", "CONF_VIDEO_ENC_STREAMING_I17" });
        }

        /// <summary>
        /// if ENABLE_STREAMING_I17 is checked, restore M_ADDRESS_I17 to the device's value and
        /// make M_ADDRESS_I17, M_PORT_I17 and CONF_VIDEO_ENC_STREAMING_I17 editable;
        /// otherwise set M_ADDRESS_I17 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I17
        /// and make the three read-only
        /// </summary>
        private void HK_248A7736FF3D3209B83918C69EE489DAE60B1142__OnGuiAction()
        {   
            // Negated value: a true checkbox value gives isChecked false, which unlocks the fields
            // below.
            bool isChecked = !this.ConvertToBool(this.Value);

            if (!isChecked)
            {
                // Restores the address of input 17 from the response value.
                this.Set(this.GetResponse("M_ADDRESS_I17"),
                    new string[] { "M_ADDRESS_I17"});
            }
            else
            {
                // Clearing the flag of input 17 here means bit 16 of the mask is cleared at the
                // next save.
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I17"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I17"});
            }

            // Clears only the checkbox's changed mark, after the fields are set.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I17" });


            // The lock state for input 17 follows isChecked.
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I17", "M_PORT_I17", "CONF_VIDEO_ENC_STREAMING_I17"});

            // Enabled on every click.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I18 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I18 is not checked
        /// disable M_ADDRESS_I18 and CONF_VIDEO_ENC_STREAMING_I18
        /// </summary>
        private void HK_7979D6505C1989DDDFBEB9D4E58C4F868D3C9E79__OnValuesReceived()
        {
            // Nothing is changed for input 18 when its address reports a multiple value.
            if (this.MultipleValue("M_ADDRESS_I18"))
            {
                return;
            }
            bool isZeroAddress = (this.Get("M_ADDRESS_I18") == "0.0.0.0");

            // Zero address gives an unchecked box; anything else gives a checked one.
            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I18" });

            // A zero address also locks the flag whose value feeds bit 17 of the mask at save.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I18", "M_PORT_I18", "CONF_VIDEO_ENC_STREAMING_I18" });
        }

        /// <summary>
        /// if ENABLE_STREAMING_I18 is checked, restore M_ADDRESS_I18 to the device's value and
        /// make M_ADDRESS_I18, M_PORT_I18 and CONF_VIDEO_ENC_STREAMING_I18 editable;
        /// otherwise set M_ADDRESS_I18 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I18
        /// and make the three read-only
        /// </summary>
        private void HK_07C22E1A5DD858B140E460C4AF3676C9CEFDF16B__OnGuiAction()
        {   
            // isChecked is the inverted checkbox value and also the lock flag.
            bool isChecked = !this.ConvertToBool(this.Value);

            if (!isChecked)
            {
                // Puts back the response address for input 18.
                this.Set(this.GetResponse("M_ADDRESS_I18"),
                    new string[] { "M_ADDRESS_I18"});
            }
            else
            {
                // Writes the zero address and clears the flag, so bit 17 is cleared when the mask
                // is saved.
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I18"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I18"});
            }

            // Marks ENABLE_STREAMING_I18 as unchanged after the writes above.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I18" });


            // Locks the fields when isChecked is true and unlocks them when it is false.
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I18", "M_PORT_I18", "CONF_VIDEO_ENC_STREAMING_I18"});

            // Enabled in both branches.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I19 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I19 is not checked
        /// disable M_ADDRESS_I19 and CONF_VIDEO_ENC_STREAMING_I19
        /// </summary>
        private void HK_5AD76111A8236E9AAB7BDEBEC507BCA9ADD0B556__OnValuesReceived()
        {
            // A multiple value for the address of input 19 leaves everything as it is.
            if (this.MultipleValue("M_ADDRESS_I19"))
            {
                return;
            }
            // Only the exact zero text counts as streaming off.
            bool isZeroAddress = (this.Get("M_ADDRESS_I19") == "0.0.0.0");

            // The checkbox for input 19 follows the zero test.
            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I19" });

            // The lock state is the string form of the zero test.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I19", "M_PORT_I19", "CONF_VIDEO_ENC_STREAMING_I19" });
        }

        /// <summary>
        /// if ENABLE_STREAMING_I19 is checked, restore M_ADDRESS_I19 to the device's value and
        /// make M_ADDRESS_I19, M_PORT_I19 and CONF_VIDEO_ENC_STREAMING_I19 editable;
        /// otherwise set M_ADDRESS_I19 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I19
        /// and make the three read-only
        /// </summary>
        private void HK_4816C7883E7B105C7189990B8DDB20F700E0A298__OnGuiAction()
        {   
            // Inverts the converted value; true here selects the zeroing branch.
            bool isChecked = !this.ConvertToBool(this.Value);

            if (!isChecked)
            {
                // Restores the address of input 19 from GetResponse.
                this.Set(this.GetResponse("M_ADDRESS_I19"),
                    new string[] { "M_ADDRESS_I19"});
            }
            else
            {
                // The zero address and cleared flag for input 19 mean bit 18 drops out of the mask
                // on save.
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I19"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I19"});
            }

            // Changed mark of the checkbox is cleared after the field writes.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I19" });


            // Same lock trio as on receive.
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I19", "M_PORT_I19", "CONF_VIDEO_ENC_STREAMING_I19"});

            // Enabled at the end of every click.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I20 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I20 is not checked
        /// disable M_ADDRESS_I20 and CONF_VIDEO_ENC_STREAMING_I20
        /// </summary>
        private void HK_DA1FDFD14B4278C5E00389039B93F4134A453911__OnValuesReceived()
        {
            // Early return on a multiple value for input 20.
            if (this.MultipleValue("M_ADDRESS_I20"))
            {
                return;
            }
            // Exact string match decides streaming off for input 20.
            bool isZeroAddress = (this.Get("M_ADDRESS_I20") == "0.0.0.0");

            // Sets the checkbox opposite to isZeroAddress.
            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I20" });

            // The lock for input 20's address, port and flag follows the zero test.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I20", "M_PORT_I20", "CONF_VIDEO_ENC_STREAMING_I20" });
        }

        /// <summary>
        /// if ENABLE_STREAMING_I20 is checked, restore M_ADDRESS_I20 to the device's value and
        /// make M_ADDRESS_I20, M_PORT_I20 and CONF_VIDEO_ENC_STREAMING_I20 editable;
        /// otherwise set M_ADDRESS_I20 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I20
        /// and make the three read-only
        /// </summary>
        private void HK_186570E3E58B0BEE4160DFBB54F068A4AA2A087E__OnGuiAction()
        {   
            // isChecked is true when the value converts to false.
            bool isChecked = !this.ConvertToBool(this.Value);

            if (!isChecked)
            {
                // The address comes back from the response value, not from the field.
                this.Set(this.GetResponse("M_ADDRESS_I20"),
                    new string[] { "M_ADDRESS_I20"});
            }
            else
            {
                // Input 20's flag is cleared, so bit 19 is cleared on save.
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I20"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I20"});
            }

            // Only the checkbox's changed mark is reset.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I20" });


            // "True" locks and "False" unlocks the three fields of input 20.
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I20", "M_PORT_I20", "CONF_VIDEO_ENC_STREAMING_I20"});

            // Enabled whichever branch ran.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I21 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I21 is not checked
        /// disable M_ADDRESS_I21 and CONF_VIDEO_ENC_STREAMING_I21
        /// </summary>
        private void HK_F48BA28DD6D8232912A271E421099C46E158E8B6__OnValuesReceived()
        {
            // Input 21 is left alone when MultipleValue is true.
            if (this.MultipleValue("M_ADDRESS_I21"))
            {
                return;
            }
            bool isZeroAddress = (this.Get("M_ADDRESS_I21") == "0.0.0.0");

            // The checkbox mirrors the inverse of the zero test.
            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I21" });

            // The lock follows the zero test for input 21.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I21", "M_PORT_I21", "CONF_VIDEO_ENC_STREAMING_I21" });
        }

        /// <summary>
        /// if ENABLE_STREAMING_I21 is checked, restore M_ADDRESS_I21 to the device's value and
        /// make M_ADDRESS_I21, M_PORT_I21 and CONF_VIDEO_ENC_STREAMING_I21 editable;
        /// otherwise set M_ADDRESS_I21 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I21
        /// and make the three read-only
        /// </summary>
        private void HK_EA7C697F4B044B5CC29E839E01A5A856E4F9E9E5__OnGuiAction()
        {   
            // Negated conversion of this.Value, used as both branch choice and lock value.
            bool isChecked = !this.ConvertToBool(this.Value);

            if (!isChecked)
            {
                // Restores input 21's address from the response.
                this.Set(this.GetResponse("M_ADDRESS_I21"),
                    new string[] { "M_ADDRESS_I21"});
            }
            else
            {
                // Clearing input 21's flag clears bit 20 at the next save.
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I21"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I21"});
            }

            // The checkbox changed mark is reset after the dependent writes.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I21" });


            // Locks or unlocks the fields of input 21.
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I21", "M_PORT_I21", "CONF_VIDEO_ENC_STREAMING_I21"});

            // Enabled on every click.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I22 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I22 is not checked
        /// disable M_ADDRESS_I22 and CONF_VIDEO_ENC_STREAMING_I22
        /// </summary>
        private void HK_052ECB71D8B82A6F661B4FB3C1EB38138D00A3B3__OnValuesReceived()
        {
            // No change for input 22 on a multiple value.
            if (this.MultipleValue("M_ADDRESS_I22"))
            {
                return;
            }
            // Exact comparison for input 22.
            bool isZeroAddress = (this.Get("M_ADDRESS_I22") == "0.0.0.0");

            // An unchecked box results only from the exact zero address.
            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I22" });

            // Lock state for input 22's trio.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I22", "M_PORT_I22", "CONF_VIDEO_ENC_STREAMING_I22" });
        }

        /// <summary>
        /// if ENABLE_STREAMING_I22 is checked, restore M_ADDRESS_I22 to the device's value and
        /// make M_ADDRESS_I22, M_PORT_I22 and CONF_VIDEO_ENC_STREAMING_I22 editable;
        /// otherwise set M_ADDRESS_I22 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I22
        /// and make the three read-only
        /// </summary>
        private void HK_91371B824C0119C31E03998EC1970A654EE31646__OnGuiAction()
        {   
            // isChecked true means the value converted to false.
            bool isChecked = !this.ConvertToBool(this.Value);

            if (!isChecked)
            {
                // Response address restored for input 22.
                this.Set(this.GetResponse("M_ADDRESS_I22"),
                    new string[] { "M_ADDRESS_I22"});
            }
            else
            {
                // Input 22's flag is cleared, so bit 21 is cleared on save.
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I22"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I22"});
            }

            // Resets the checkbox changed mark.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I22" });


            // Lock follows isChecked.
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I22", "M_PORT_I22", "CONF_VIDEO_ENC_STREAMING_I22"});

            // Enabled in both branches.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I23 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I23 is not checked
        /// disable M_ADDRESS_I23 and CONF_VIDEO_ENC_STREAMING_I23
        /// </summary>
        private void HK_3F61B4AC9BC25E5EE41E79BFCB35B0BF4402C8A7__OnValuesReceived()
        {
            // Early exit for input 23 on a multiple value.
            if (this.MultipleValue("M_ADDRESS_I23"))
            {
                return;
            }
            // Exact zero match for input 23.
            bool isZeroAddress = (this.Get("M_ADDRESS_I23") == "0.0.0.0");

            // The checkbox is the inverse of the zero test.
            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I23" });

            // Lock state follows the zero test.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I23", "M_PORT_I23", "CONF_VIDEO_ENC_STREAMING_I23" });
        }

        /// <summary>
        /// if ENABLE_STREAMING_I23 is checked, restore M_ADDRESS_I23 to the device's value and
        /// make M_ADDRESS_I23, M_PORT_I23 and CONF_VIDEO_ENC_STREAMING_I23 editable;
        /// otherwise set M_ADDRESS_I23 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I23
        /// and make the three read-only
        /// </summary>
        private void HK_D1E8C2517AEAD85D97A474A94897EBFBD46802E1__OnGuiAction()
        {   
            // Inverted value decides both the branch and the lock.
            bool isChecked = !this.ConvertToBool(this.Value);

            if (!isChecked)
            {
                // Restores input 23's address from the response.
                this.Set(this.GetResponse("M_ADDRESS_I23"),
                    new string[] { "M_ADDRESS_I23"});
            }
            else
            {
                // Input 23's flag is cleared, so bit 22 is cleared on save.
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I23"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I23"});
            }

            // Changed mark reset for the checkbox only.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I23" });


            // "True" or "False" lock for input 23.
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I23", "M_PORT_I23", "CONF_VIDEO_ENC_STREAMING_I23"});

            // Enabled on every click.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I24 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I24 is not checked
        /// disable M_ADDRESS_I24 and CONF_VIDEO_ENC_STREAMING_I24
        /// </summary>
        private void HK_2C90B931BCDFC57D727331780659A04C1C92D78E__OnValuesReceived()
        {
            // Input 24 is unchanged on a multiple value.
            if (this.MultipleValue("M_ADDRESS_I24"))
            {
                return;
            }
            // Exact comparison for input 24.
            bool isZeroAddress = (this.Get("M_ADDRESS_I24") == "0.0.0.0");

            // A zero address leaves the checkbox unchecked.
            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I24" });

            // The zero address locks input 24's trio.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I24", "M_PORT_I24", "CONF_VIDEO_ENC_STREAMING_I24" });
        }

        /// <summary>
        /// if ENABLE_STREAMING_I24 is checked, restore M_ADDRESS_I24 to the device's value and
        /// make M_ADDRESS_I24, M_PORT_I24 and CONF_VIDEO_ENC_STREAMING_I24 editable;
        /// otherwise set M_ADDRESS_I24 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I24
        /// and make the three read-only
        /// </summary>
        private void HK_D1FA6CA22570034672760C5F81F59E436D39C4FB__OnGuiAction()
        {   
            // isChecked is the negation of the converted value.
            bool isChecked = !this.ConvertToBool(this.Value);

            if (!isChecked)
            {
                // Response address restored for input 24.
                this.Set(this.GetResponse("M_ADDRESS_I24"),
                    new string[] { "M_ADDRESS_I24"});
            }
            else
            {
                // Input 24's flag is cleared, so bit 23 is cleared on save.
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I24"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I24"});
            }

            // Resets the changed mark of ENABLE_STREAMING_I24.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I24" });


            // Lock follows isChecked.
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I24", "M_PORT_I24", "CONF_VIDEO_ENC_STREAMING_I24"});

            // Enabled in both branches.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I25 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I25 is not checked
        /// disable M_ADDRESS_I25 and CONF_VIDEO_ENC_STREAMING_I25
        /// </summary>
        private void HK_9176FED2F32D5B1DF4FBF1E720D8F813C9760CEF__OnValuesReceived()
        {
            // No change for input 25 on a multiple value.
            if (this.MultipleValue("M_ADDRESS_I25"))
            {
                return;
            }
            // Exact zero match for input 25.
            bool isZeroAddress = (this.Get("M_ADDRESS_I25") == "0.0.0.0");

            // The checkbox follows the inverse of the match.
            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I25" });

            // The lock follows the match.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I25", "M_PORT_I25", "CONF_VIDEO_ENC_STREAMING_I25" });
        }

        /// <summary>
        /// if ENABLE_STREAMING_I25 is checked, restore M_ADDRESS_I25 to the device's value and
        /// make M_ADDRESS_I25, M_PORT_I25 and CONF_VIDEO_ENC_STREAMING_I25 editable;
        /// otherwise set M_ADDRESS_I25 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I25
        /// and make the three read-only
        /// </summary>
        private void HK_F4BEFCA72A110B4D7E081EF7E7506BF1EC4DC11D__OnGuiAction()
        {   
            // Inverted converted value for input 25.
            bool isChecked = !this.ConvertToBool(this.Value);

            if (!isChecked)
            {
                // Restores the response address.
                this.Set(this.GetResponse("M_ADDRESS_I25"),
                    new string[] { "M_ADDRESS_I25"});
            }
            else
            {
                // Input 25's flag is cleared, so bit 24 is cleared on save.
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I25"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I25"});
            }

            // Checkbox changed mark reset.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I25" });


            // Lock state for input 25.
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I25", "M_PORT_I25", "CONF_VIDEO_ENC_STREAMING_I25"});

            // Enabled on every click.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I26 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I26 is not checked
        /// disable M_ADDRESS_I26 and CONF_VIDEO_ENC_STREAMING_I26
        /// </summary>
        private void HK_2AEC3EA3552E82958E4E8B5C3057FA9693A4AA6E__OnValuesReceived()
        {
            // Input 26 is unchanged on a multiple value.
            if (this.MultipleValue("M_ADDRESS_I26"))
            {
                return;
            }
            // Exact comparison for input 26.
            bool isZeroAddress = (this.Get("M_ADDRESS_I26") == "0.0.0.0");

            // Checkbox set opposite to the zero test.
            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I26" });

            // Locks input 26's trio for a zero address.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I26", "M_PORT_I26", "CONF_VIDEO_ENC_STREAMING_I26" });
        }

        /// <summary>
        /// if ENABLE_STREAMING_I26 is checked, restore M_ADDRESS_I26 to the device's value and
        /// make M_ADDRESS_I26, M_PORT_I26 and CONF_VIDEO_ENC_STREAMING_I26 editable;
        /// otherwise set M_ADDRESS_I26 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I26
        /// and make the three read-only
        /// </summary>
        private void HK_66B8D883420B32FBB1AE6CDD8B4210C9C33B7C85__OnGuiAction()
        {   
            // isChecked is true when the value converts to false.
            bool isChecked = !this.ConvertToBool(this.Value);

            if (!isChecked)
            {
                // Response address restored for input 26.
                this.Set(this.GetResponse("M_ADDRESS_I26"),
                    new string[] { "M_ADDRESS_I26"});
            }
            else
            {
                // Input 26's flag is cleared, so bit 25 is cleared on save.
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I26"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I26"});
            }

            // Changed mark reset after the writes.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I26" });


            // Lock follows isChecked.
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I26", "M_PORT_I26", "CONF_VIDEO_ENC_STREAMING_I26"});

            // Enabled whichever branch ran.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I27 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I27 is not checked
        /// disable M_ADDRESS_I27 and CONF_VIDEO_ENC_STREAMING_I27
        /// </summary>
        private void HK_308CDF01E961B44F063C7B72F86DE3177E5D4D8E__OnValuesReceived()
        {
            // No change for input 27 on a multiple value.
            if (this.MultipleValue("M_ADDRESS_I27"))
            {
                return;
            }
            // Exact zero match for input 27.
            bool isZeroAddress = (this.Get("M_ADDRESS_I27") == "0.0.0.0");

            // The checkbox is the inverse of the match.
            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I27" });

            // Lock state for input 27.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I27", "M_PORT_I27", "CONF_VIDEO_ENC_STREAMING_I27" });
        }

        /// <summary>
        /// if ENABLE_STREAMING_I27 is checked, restore M_ADDRESS_I27 to the device's value and
        /// make M_ADDRESS_I27, M_PORT_I27 and CONF_VIDEO_ENC_STREAMING_I27 editable;
        /// otherwise set M_ADDRESS_I27 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I27
        /// and make the three read-only
        /// </summary>
        private void HK_75570639FAA6BD41351D9AAF1A3532DA25B63DA0__OnGuiAction()
        {   
            // Negated conversion for input 27.
            bool isChecked = !this.ConvertToBool(this.Value);

            if (!isChecked)
            {
                // Response address restored.
                this.Set(this.GetResponse("M_ADDRESS_I27"),
                    new string[] { "M_ADDRESS_I27"});
            }
            else
            {
                // Input 27's flag is cleared, so bit 26 is cleared on save.
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I27"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I27"});
            }

            // Checkbox changed mark reset.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I27" });


            // Lock follows isChecked.
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I27", "M_PORT_I27", "CONF_VIDEO_ENC_STREAMING_I27"});

            // Enabled on every click.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I28 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I28 is not checked
        /// disable M_ADDRESS_I28 and CONF_VIDEO_ENC_STREAMING_I28
        /// </summary>
        private void HK_8D32FDAFDB0E9400C8A6A8EC7D74AB80CD6A1072__OnValuesReceived()
        {
            // Input 28 is unchanged on a multiple value.
            if (this.MultipleValue("M_ADDRESS_I28"))
            {
                return;
            }
            // Exact comparison for input 28.
            bool isZeroAddress = (this.Get("M_ADDRESS_I28") == "0.0.0.0");

            // Checkbox set from the inverse of the zero test.
            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I28" });

            // A zero address locks input 28's trio.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I28", "M_PORT_I28", "CONF_VIDEO_ENC_STREAMING_I28" });
        }

        /// <summary>
        /// if ENABLE_STREAMING_I28 is checked, restore M_ADDRESS_I28 to the device's value and
        /// make M_ADDRESS_I28, M_PORT_I28 and CONF_VIDEO_ENC_STREAMING_I28 editable;
        /// otherwise set M_ADDRESS_I28 to 0.0.0.0, clear CONF_VIDEO_ENC_STREAMING_I28
        /// and make the three read-only
        /// </summary>
        private void HK_21FD50B37003C69FF1E08EEEC6E8EAFD176EF4F1__OnGuiAction()
        {   
            // isChecked is the inverted value for input 28.
            bool isChecked = !this.ConvertToBool(this.Value);

            if (!isChecked)
            {
                // Response address restored for input 28.
                this.Set(this.GetResponse("M_ADDRESS_I28"),
                    new string[] { "M_ADDRESS_I28"});
            }
            else
            {
                // Input 28's flag is cleared, so bit 27 is cleared on save.
                this.Set("0.0.0.0", new string[] { "M_ADDRESS_I28"});
                this.Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I28"});
            }

            // Changed mark reset.
            this.SetChanged(false, new string[] { "ENABLE_STREAMING_I28" });


            // Lock follows isChecked.
            this.SetAttribute(isChecked.ToString(),
                "readonly", new string[] {"M_ADDRESS_I28", "M_PORT_I28", "CONF_VIDEO_ENC_STREAMING_I28"});

            // Enabled in both branches.
            this.Enable(true, new string[] { "$buttonset" });
        }

        /// <summary>
        /// after the values have been received from the device, if the M_ADDRESS_I29 
        /// is equal to 0.0.0.0, then make sure that STREAMING_I29 is not checked
        /// disable M_ADDRESS_I29 and CONF_VIDEO_ENC_STREAMING_I29
        /// </summary>
        private void HK_AF9F6EEA81233F7095C6C9B0D979AADF7BE4A497__OnValuesReceived()
        {
            // Input 29 is left unchanged on a multiple value.
            if (this.MultipleValue("M_ADDRESS_I29"))
            {
                return;
            }
            // Exact zero match for input 29, whose flag maps to bit 28 of the mask.
            bool isZeroAddress = (this.Get("M_ADDRESS_I29") == "0.0.0.0");

            // The checkbox for input 29 follows the inverse of the match.
            this.Set(!isZeroAddress, new string[] { "ENABLE_STREAMING_I29" });

            // A zero address locks the address, port and flag of input 29, so its bit keeps
            // whatever the bitmask receive handler set.
            this.SetAttribute(isZeroAddress.ToString(),
                "readonly", new string[] { "M_ADDRESS_I29", "M_PORT_I29", "CONF_VIDEO_ENC_STREAMING_I29" });
        }
        #endregion
    }
}
