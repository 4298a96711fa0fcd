/*
 * Turns the status of a wireless pendant, polled through the form, into machine actions.
 * GetDisplayStatus is the per-poll entry point. It reads keys, the wheel counter, the link flag
 * and signal strength, debounces the link, and turns the raw wheel counter into a per-poll delta.
 * It then calls KeyEvent for buttons and MPGkezeles for wheel motion. Both rely on state that
 * persists between polls: the key latch KeyKodL, the previous counter MPGL, the previous link flag
 * RFconnectL, EncJogAxis, State and myform.MPGmode. InitializeComponent must run first, because it
 * supplies the UC and myform references that every other method uses.
 */
using System;

namespace Plugins
{
    public class DisplayData
    {
        /// <summary>
        /// Controller interface, taken from the plugin main object in InitializeComponent; every
        /// LED read, button call and jog goes through it.
        /// </summary>
        private Plugininterface.Entry UC;

        private PluginForm myform;

        public int OpenCounter;

        /// <summary>
        /// Display buffer of four rows of characters, filled with spaces by InitializeComponent.
        /// </summary>
        public char[,] DD = new char[4,25];
        public char[] DDI = new char[4];

        private int[] dummy = new int[10];
        private char[] dummy2 = new char[30];

        public int Sor;

        public byte[] Sorszam = new byte[6];

        /// <summary>
        /// Key bits received in the latest poll; it is forced to 0 while the link is down or
        /// USBState is not 1, so no key can fire then.
        /// </summary>
        public long KeyKod;
        /// <summary>
        /// Latch of key bits already seen as pressed, shared by KeyCheckDown and KeyCheckUp to
        /// detect edges across polls.
        /// </summary>
        public long KeyKodL;

        /// <summary>
        /// Wheel movement for the current poll, as a signed delta; in 2xMPG mode it is rewritten as
        /// a whole number of axis steps.
        /// </summary>
        public short MPG;
        /// <summary>
        /// Raw wheel counter from the previous poll, subtracted from the new counter to get MPG.
        /// </summary>
        public short MPGL;

        public bool PLoad;

        public int State;

        public int USBRXerror;
        public int USBTXerror;

        public bool RFconnect;
        /// <summary>
        /// Link flag from the previous poll, compared with RFconnect to find the moment of
        /// connecting or disconnecting.
        /// </summary>
        private bool RFconnectL;

        public bool WAOT;



        private char[] dummy3 = new char[30];
        private char[] Sz = new char[20];

        public int LCDido;
        public int LEDfeny;
        public int Tizedes;
        public int MPGseb;
        public int RFant;
        public int RFCH;
        public int Region;
        public int USBState;

        public int F1Macro;
        public int F2Macro;
        public int F3Macro;
        public int F4Macro;
        public int F5Macro;

        public int SafetyButtonMode;
        public int SafetyButtonAction;

        public bool EnableStopRewind;

        public int SelectedFButtonNumSetting;
        public int ProbeBUttonMode;
        public int AxisButtonMode;
        public int MPGButtonMode;

        /// <summary>
        /// Counts consecutive polls without a link; RFconnect drops only after six in a row, so
        /// short dropouts are ignored.
        /// </summary>
        private int RFconnectCount;

        public double Temp1;
        public double Temp2;
        public int Temp3;
        public int Temp4;
        public int Temp5;
        public int Temp6;
        public int Temp7;
        public int Temp8;
        public int Temp9; 

        public bool THCEmulation;
        private int LEncJogAxis;
        /// <summary>
        /// Selected wheel target: 0..5 are axes, which SetEncJogAxis passes to the controller,
        /// while 6 and 7 make the wheel press the spindle or feed override buttons in MPGkezeles.
        /// </summary>
        public int EncJogAxis;

        private long[] KeyB = new long[]
        {
            1,
            2,
            4,
            8,
            16,
            32,
            64,
            128,
            256
        };

        /// <summary>
        /// Countdown set from outside; when it reaches 1, KeyEvent switches the MPG jog off.
        /// </summary>
        public int KeyTime;

        private int MPGFilterCount;
        /// <summary>
        /// Length of the moving average over wheel deltas in jog mode; values of 1 or less use only
        /// the latest delta.
        /// </summary>
        public int MPGFilter;

        private int Summa;

        /// <summary>
        /// Ring buffer of recent wheel deltas; the write index stays within 0..25.
        /// </summary>
        private int[] MPGStepCount = new int[28];

        private double MPGVel;
        /// <summary>
        /// Scales the averaged wheel delta into a jog speed percentage before the 100/10/1 percent
        /// factor is applied.
        /// </summary>
        public double MPGSpeedMultiplier = 5;
        private double JogVelMax;
        /// <summary>
        /// Distance carried between polls in 2xMPG mode that has not yet added up to a whole axis
        /// step.
        /// </summary>
        public double MPGsumma;

        private int AxisButtonTime;
        /// <summary>
        /// True once the axis key has been held for five polls; while set, the wheel chooses the
        /// axis instead of moving it.
        /// </summary>
        public bool AxisButtonPressed;

        /// <summary>
        /// Toggles every fifth poll; it is restarted from false when the wheel changes axis.
        /// </summary>
        public bool Blink;
        private int BlinkTime;



        /// <summary>
        /// Copies the controller and form references from the plugin and resets display, key, wheel
        /// and link state; this must run before any polling.
        /// </summary>
        public void InitializeComponent(UCCNCplugin Pluginmain)
        {

            UC = Pluginmain.UC;

            myform = Pluginmain.myform;

            for (int i = 0; i < 24; i++)
            {
                DD[0, i] = ' ';
                DD[1, i] = ' ';
                DD[2, i] = ' ';
                DD[3, i] = ' ';
            }
            DDI[0] = ' ';
            DDI[1] = ' ';
            DDI[2] = ' ';
            DDI[3] = ' ';

            Sorszam = new byte[6];
            KeyKod = 0L;
            MPG = 0;

            PLoad = false;

            State = 0;

            RFconnect = false;

            MPGseb = 0;
            RFant = 0;

            USBState = 0;
        }


        /// <summary>
        /// Returns the index of the first lit LED among 155..160 as an axis 0..5, or 0 if none is
        /// lit.
        /// </summary>
        private int GetEncJogAxis()
        {
            if (UC.GetLED(155)) return 0;
            if (UC.GetLED(156)) return 1;
            if (UC.GetLED(157)) return 2;
            if (UC.GetLED(158)) return 3;
            if (UC.GetLED(159)) return 4;
            if (UC.GetLED(160)) return 5;
            return 0;
        }
        /// <summary>
        /// Only axes 0..5 are sent, as buttons 220..225; values 6 and 7 stay local to this class.
        /// </summary>
        private void SetEncJogAxis(int Axis)
        {
            if (Axis >= 0 && Axis <= 5)
            {
                UC.Callbutton(220 + Axis);
            }
        }


        /// <summary>
        /// Returns 0 for LED 145 or 146, 1..3 for LEDs 152..154, and 0 otherwise.
        /// </summary>
        private int GetJogMode()
        {
            if (UC.GetLED(145)) return 0;
            if (UC.GetLED(146)) return 0;
            if (UC.GetLED(152)) return 1;
            if (UC.GetLED(153)) return 2;
            if (UC.GetLED(154)) return 3;
            return 0;
        }

        public bool DisplaySetting()
        {
            // The channel byte is RFCH in region 0 and RFCH + 8 otherwise; for example, RFCH 3 in
            // another region sends 11.
            if (Region == 0) myform.UCR201Settings((byte)RFCH);
            else myform.UCR201Settings((byte)(RFCH + 8));

            PLoad = false;

            return false;
        }

        public bool GetDisplayStatus()
        {
            long key = 0;
            short mpg = 0;
            int rssi = 0;
            bool Connect = false;



            // A positive status result skips the whole poll, so keys and wheel keep their previous
            // values; only the link history is updated.
            if (myform == null || myform.UCR201Status(ref key, ref mpg, ref Connect, ref rssi) > 0)
            {
                RFconnectL = RFconnect;
                return true;
            }

            // ha hosszabb ideig nincs MPG csomag akkor lépjen ki 
            if (Connect == false)
            {
                RFconnectCount++;
                if (RFconnectCount > 5)
                {
                    RFconnect = false;
                    RFconnectCount = 0;
                }
            }
            else
            {
                RFconnect = true;
                RFconnectCount = 0;
            }

            // rádió antenna erő 
            if (USBState == 1)
            {
                // Maps signal strength linearly and clamps it to 0..1000. For example, 50 gives
                // (50 - 36) * 23 = 322, 80 gives 1012 and is clamped to 1000, and 30 gives a
                // negative value and so 0.
                rssi = (rssi - 36) * 23;
                if (rssi > 1000)
                    RFant = 1000;
                else if (rssi < 0)
                    RFant = 0;
                else
                    RFant = rssi;
            }
            else RFant = 500;

            if (RFconnect && USBState == 1) KeyKod = key; else KeyKod = 0;


            // ha a 2xMPG vagy a forgókapcsolós QCP mode be van állítva akkor az mpg értékét néggyel oszthatóra kerekíti
            if (myform.MPGmode == 2 || EncJogAxis == 6 || EncJogAxis == 7 || AxisButtonPressed)
            {
                // Rounds the counter to the nearest multiple of four, because the arithmetic shift
                // floors. For example, 5 becomes 7, then 1, then 4; 6 becomes 8; and -5 becomes
                // -3, then -1, then -4.
                mpg += 2;
                mpg = (short)(mpg >> 2);
                mpg = (short)(mpg << 2);
            }


            // a kapcsolat visszabözén, vagy az újra csatlakozásnál, nem léptet 
            if (!RFconnectL && RFconnect)
            {
                // On the poll where the link comes up, the stored counter is set to the current
                // value, so the counter's jump while disconnected does not become motion.
                MPGL = mpg;
            }

            // ha a csatlakozás megvan akkor a beérkező csomagokat léptetésre használja 
            if (RFconnect)
            {
                if (CheckMPGSafetyButton())     // biztonsági gomb
                {
                    // The short cast absorbs counter wraparound. For example, a previous value of
                    // 32766 and a new value of -32766 give an int difference of -65532, which
                    // casts to 4.
                    MPG = (short)(mpg - MPGL);
                    MPGL = mpg;
                }
                else
                {
                    // ha a kapcsolat megvan, de a biztonsági gomb nincs lenyomva akkor MPG-t törli, 
                    MPG = 0;
                    // Tracks the counter while motion is blocked, so releasing the safety button
                    // does not replay the turns made meanwhile.
                    MPGL = mpg;
                }
            }
            else
            {
                MPG = 0;
                MPGL = 0;
            }


            // ha '2xMPG / 10MPG /Jog mode' vagy átkapcsol a forgókapcsolós mode be van
            // állítva akkor az mpg léptetése négyszer kisebb
            if (myform.MPGmode == 2 || EncJogAxis == 6 || EncJogAxis == 7 || AxisButtonPressed)
            {
                // In these modes the rounded delta is counted in detents of four, so a delta of 8
                // becomes 2.
                MPG = (short)(MPG / 4);
            }




            // Keys are handled before the wheel, so a mode or axis change made by a key in this
            // poll already applies to this poll's wheel delta.
            KeyEvent();

            BlinkTime++;
            if (BlinkTime > 4)
            {
                BlinkTime = 0;
                Blink = !Blink;
            }

            // mpg kezelés
            MPGkezeles();

            // Stores the link state last, so both KeyEvent and MPGkezeles still see the previous
            // value during this poll.
            RFconnectL = RFconnect;

            return false;
        }


        /// <summary>
        /// SafetyButtonAction 0 lets keys work without the safety button. Otherwise mode 1 needs
        /// bit 0x40000, mode 2 needs bit 0x20000, mode 3 needs both, and any other mode value
        /// blocks keys.
        /// </summary>
        private bool CheckKEYSafetyButton()
        {
            if (SafetyButtonAction == 0) return true;
            if (SafetyButtonMode == 0) return true;
            if (SafetyButtonMode == 1)
            {
                if ((KeyKod & 0x40000) > 0) return true;
            }
            if (SafetyButtonMode == 2)
            {
                if ((KeyKod & 0x20000) > 0) return true;
            }
            if (SafetyButtonMode == 3)
            {
                if (((KeyKod & 0x40000) > 0) && ((KeyKod & 0x20000) > 0)) return true;
            }
            return false;
        }

        /// <summary>
        /// This is the same test as for keys, except that SafetyButtonAction 1 frees the wheel
        /// instead; so one action value lifts the safety requirement from keys and the other from
        /// the wheel.
        /// </summary>
        private bool CheckMPGSafetyButton()
        {
            if (SafetyButtonAction == 1) return true;
            if (SafetyButtonMode == 0) return true;
            if (SafetyButtonMode == 1)
            {
                if ((KeyKod & 0x40000) > 0) return true;
            }
            if (SafetyButtonMode == 2)
            {
                if ((KeyKod & 0x20000) > 0) return true;
            }
            if (SafetyButtonMode == 3)
            {
                if (((KeyKod & 0x40000) > 0) && ((KeyKod & 0x20000) > 0)) return true;
            }
            return false;
        }




        private void MPGkezeles()
        {
            // While the axis key is held, each poll with a nonzero wheel delta moves the selection
            // by exactly one, whatever the delta's size, after stopping any jog on the old axis.
            if (AxisButtonPressed && myform.MPGmode != 0)
            {
                if (MPG < 0)
                {
                    UC.JogOnSpeed(EncJogAxis, false, 0);
                    EncJogAxis--;
                    if (EncJogAxis < 0)
                    {
                        // Wraps below 0 to 5, or to 7 when the 6 and 7 targets are allowed.
                        if (AxisButtonMode == 1) EncJogAxis = 5; else EncJogAxis = 7;
                    }
                    // The chain runs downward, and each test sees the value left by the test
                    // above, so several disabled axes in a row are skipped in one turn. Axes 3..5
                    // are also skipped when CheckSlave reports them; the checkbox index is 1 +
                    // axis * 9, so axis 2 reads checkbox 19.
                    if (EncJogAxis == 5) if (myform.CheckSlave(EncJogAxis) == true || UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false) EncJogAxis--;
                    if (EncJogAxis == 4) if (myform.CheckSlave(EncJogAxis) == true || UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false) EncJogAxis--;
                    if (EncJogAxis == 3) if (myform.CheckSlave(EncJogAxis) == true || UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false) EncJogAxis--;
                    if (EncJogAxis == 2) if (UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false) EncJogAxis--;
                    if (EncJogAxis == 1) if (UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false) EncJogAxis--;
                    if (EncJogAxis == 0) if (UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false) EncJogAxis--;
                    Blink = false;
                    BlinkTime = 0;
                    SetEncJogAxis(EncJogAxis);
                    return;
                }
                if (MPG > 0)
                {
                    UC.JogOnSpeed(EncJogAxis, false, 0);
                    EncJogAxis++;
                    // This mirrors the downward chain, moving upward, so consecutive disabled axes
                    // are passed in one step before the wrap check below.
                    if (EncJogAxis == 0) if (UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false) EncJogAxis++;
                    if (EncJogAxis == 1) if (UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false) EncJogAxis++;
                    if (EncJogAxis == 2) if (UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false) EncJogAxis++;
                    if (EncJogAxis == 3) if (myform.CheckSlave(EncJogAxis) == true || UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false) EncJogAxis++;
                    if (EncJogAxis == 4) if (myform.CheckSlave(EncJogAxis) == true || UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false) EncJogAxis++;
                    if (EncJogAxis == 5) if (myform.CheckSlave(EncJogAxis) == true || UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false) EncJogAxis++;
                    if (AxisButtonMode == 1)
                    {
                        if (EncJogAxis > 5) EncJogAxis = 0;
                    } else
                    {
                        if (EncJogAxis > 7) EncJogAxis = 0;
                    }
                    Blink = false;
                    BlinkTime = 0;
                    SetEncJogAxis(EncJogAxis);
                    return;
                }
            }
            else
            {
                // MPG jog
                if (myform.MPGmode == 1)
                {
                    // On the poll where the link drops, the jog is only stopped and no new speed
                    // is sent.
                    if (RFconnectL && !RFconnect)
                    {
                        UC.JogOnSpeed(EncJogAxis, false, 0);
                    }
                    else
                    {
                        bool dir = false;

                        // The counter is advanced before writing, and it resets once it reaches
                        // MPGFilter. With MPGFilter 4 the writes go to slots 1, 2, 3, 0, 1 and so
                        // on; with MPGFilter 1 or less every write lands in slot 0.
                        MPGFilterCount++;
                        if (MPGFilterCount >= MPGFilter || MPGFilterCount > 25)
                        {
                            MPGFilterCount = 0;
                        }
                        MPGStepCount[MPGFilterCount] = MPG;

                        if (MPGFilter > 1)
                        {
                            Summa = 0;
                            for (int i = 0; i < MPGFilter; i++)
                            {
                                Summa = Summa + MPGStepCount[i];
                            }
                            // For example, slots holding 4, 4, 0 and 0 with MPGFilter 4 give Summa
                            // 8 and a velocity of 2.
                            MPGVel = (double) Summa/MPGFilter;
                        }
                        else
                        {
                            MPGVel = MPGStepCount[0];
                        }

                        // Continuing the example, 2 * 5 = 10 percent, and at the 10 percent
                        // setting 10 * 10 / 100 = 1. The result is clamped to ±100 and its sign
                        // becomes the direction flag.
                        JogVelMax = MPGVel*MPGSpeedMultiplier;
                        JogVelMax = JogVelMax*GetMPGSpeed()/100;
                        if (JogVelMax > 100) JogVelMax = 100;
                        if (JogVelMax < -100) JogVelMax = -100;
                        if (JogVelMax < 0)
                        {
                            JogVelMax = Math.Abs(JogVelMax);
                            dir = true;
                        }
                        UC.JogOnSpeed(EncJogAxis, dir, JogVelMax);
                    }
                }


                // 2xMPG
                if (myform.MPGmode == 2)
                {
                    // Turns wheel detents into distance and converts whole axis steps into a
                    // relative move, carrying the remainder. For example, with a 0.001 step and
                    // 0.005 per axis step, a delta of 2 gives 0.002, which is carried. A following
                    // delta of 4 brings the total to 0.006, which gives 1.7, so 1 step, leaving
                    // 0.001.
                    MPGsumma = MPGsumma + (MPG*GetMPGStep());
                    MPG = 0;
                    if (Math.Abs(MPGsumma) >= GetAxisStepPer(EncJogAxis))
                    {
                        double temp;
                        if (MPGsumma > 0)
                        {
                            // Rounds half away from zero, so the remainder kept in MPGsumma never
                            // exceeds half a step in either direction.
                            temp = (MPGsumma/GetAxisStepPer(EncJogAxis) + 0.5);
                        }
                        else
                        {
                            temp = (MPGsumma/GetAxisStepPer(EncJogAxis) - 0.5);
                        }
                        MPG = (short)temp;
                        MPGsumma = MPGsumma - (MPG*GetAxisStepPer(EncJogAxis));
                    }
                    if (MPG > 0) UC.AddLinearMoveRel(EncJogAxis, GetAxisStepPer(EncJogAxis), Math.Abs(MPG), GetMPGSpeed(), false);
                    if (MPG < 0) UC.AddLinearMoveRel(EncJogAxis, GetAxisStepPer(EncJogAxis), Math.Abs(MPG), GetMPGSpeed(), true);
                }

                // spindle forgókapcsolóra
                if (EncJogAxis == 6)
                {
                    // Each poll presses the button at most once, however far the wheel moved.
                    if (MPG < 0) UC.Callbutton(133); // /-gomb
                    if (MPG > 0) UC.Callbutton(132); // /+gomb
                }
                // feed forgókapcsolóra
                if (EncJogAxis == 7)
                {
                    if (MPG < 0) UC.Callbutton(135); // /-gomb
                    if (MPG > 0) UC.Callbutton(134); // /+gomb
                }
            }
        }


        // 1 / axis step per
        private double GetAxisStepPer(int Axis)
        {
            // Clamps the axis to 0..5 and reads field 8 + axis * 15; for example, axis 2 reads
            // field 38.
            if (Axis < 0) Axis = 0;
            if (Axis > 5) Axis = 5;

            Axis = 8 + Axis*15;


            return 1/UC.Getfielddouble(true, Axis);
        } 


        // 100% 10% 1% Konf
        private double GetMPGSpeed()
        {
            // MPGseb 0..2 select fixed percentages, and 3, the last value reached by key 11, uses
            // the configured field 913.
            if (MPGseb == 0) return 100;
            if (MPGseb == 1) return 10;
            if (MPGseb == 2) return 1;
            return UC.Getfielddouble(false, 913);
        }


        // Step lépésköz 
        private double GetMPGStep()
        {
            // The first lit LED among 148..151 picks the step distance; if none is lit, field 2027
            // is used.
            if (UC.GetLED(148)) return 0.001;
            if (UC.GetLED(149)) return 0.01;
            if (UC.GetLED(150)) return 0.1;
            if (UC.GetLED(151)) return 1;

            return UC.Getfielddouble(false, 2027);
        }


        // gombok kezelése
        private void KeyEvent()
        {
            // The safety result is computed once, from this poll's key bits, and gates every key
            // below.
            bool SafetyOK = CheckKEYSafetyButton();

            if (KeyTime == 1 || UC.GetLED(236))
            {
                UC.MPGJogOff(0);
            }

            // Counts down to 0, so the MPG jog is switched off on the poll where the countdown
            // passes 1.
            if (KeyTime != 0) KeyTime--;

            // C.Start / C.Stop
            if (KeyCheckDown(5))
            {
                if (SafetyOK)
                {
                    // progm fut?
                    if (UC.GetLED(18))
                    {
                        // Sets State 1 while LED 18 is lit, and State 2 when the cycle start
                        // button is pressed; the probe stop branch fires only when State is still
                        // 2.
                        State = 1;
                        UC.Callbutton(128);
                    } 
                    else if (UC.GetLED(217) && State == 2)  // probing ?
                    {
                        State = 1;
                        UC.Callbutton(524);    // probe stop
                    }
                    else
                    {
                        State = 2;
                        UC.Callbutton(523);    // cycle Start
                    }
                }
            }

            // Reset
            if (KeyCheckDown(6))
            {
                if (SafetyOK)
                {
                    // Progam end / Tool chg ?
                    if (UC.GetLED(54))
                    {
                        UC.Callbutton(130);
                        State = 0;
                    } 
                    else if (UC.GetLED(18))
                    {
                        // Stop Rewind
                        if (EnableStopRewind)
                        {
                            UC.Callbutton(127);
                        }
                        State = 0;
                    }
                    else
                        UC.Callbutton(130);
                }
            }

            // Bit 19 is watched on release; while it is held, the block below forces button 512
            // and sets State 3 on every poll.
            if (KeyCheckUp(19) && RFconnect && UC.GetLED(25)) // MPG off
            {
                UC.Callbutton(513);
                UC.Callbutton(130);     // Reset All G-code
                State = 0;
            }

            // 0x80000 is 1 << 19, the same key that KeyCheckUp watches above.
            if ((KeyKod & 0x80000) > 0) // MPG on
            {
                if (!UC.GetLED(25)) UC.Callbutton(512);
                State = 3;
            }


            if (KeyCheckDown(8))
            {
                if (SafetyOK)
                {
                    UC.Callbutton(114); // M.Start
                }
            }

            // spindle
            if (KeyCheckDown(14))
            {
                if (SafetyOK && State == 0)
                {
                    if (myform.MPGmode != 0)
                    {
                        if (UC.GetLED(155)) UC.Callbutton(100);
                        if (UC.GetLED(156)) UC.Callbutton(101);
                        if (UC.GetLED(157)) UC.Callbutton(102);
                        if (UC.GetLED(158)) UC.Callbutton(103);
                        if (UC.GetLED(159)) UC.Callbutton(104);
                        if (UC.GetLED(160)) UC.Callbutton(105);
                    }
                }
            }

            // axis button
            if (KeyCheck(9) && SafetyOK)
            {
                // The hold counter stops at 5, so AxisButtonPressed turns true on the fifth
                // consecutive poll with the key down and stays true until release. The first poll
                // of a press still advances the axis once below.
                if (AxisButtonTime < 5) AxisButtonTime++;

                if (AxisButtonTime >= 5)
                {
                    AxisButtonPressed = true;
                    // stop the jog on the previous axis
                    UC.JogOnSpeed(EncJogAxis, false, 0);
                }
            }
            else
            {
                AxisButtonTime = 0;
                AxisButtonPressed = false;
            }
            if (KeyCheckDown(9))
            {
                if (SafetyOK && AxisButtonPressed == false)
                {
                    if (myform.MPGmode != 0 && State == 0)
                    {
                        UC.JogOnSpeed(EncJogAxis, false, 0);

                        // Cycles through 0..7, skipping unchecked axes and slave axes 3..5.
                        // AxisButtonMode 1 folds 6 and 7 back to 0.
                        if (EncJogAxis < 7) EncJogAxis++; else EncJogAxis = 0;
                        if (EncJogAxis == 0 && (UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false)) EncJogAxis++;
                        if (EncJogAxis == 1 && (UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false)) EncJogAxis++;
                        if (EncJogAxis == 2 && (UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false)) EncJogAxis++;
                        if (EncJogAxis == 3) if (myform.CheckSlave(EncJogAxis) == true || (UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false)) EncJogAxis++;
                        if (EncJogAxis == 4) if (myform.CheckSlave(EncJogAxis) == true || (UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false)) EncJogAxis++;
                        if (EncJogAxis == 5) if (myform.CheckSlave(EncJogAxis) == true || (UC.Getcheckboxstate(true, 1 + EncJogAxis*9) == false)) EncJogAxis++;
                        if (AxisButtonMode == 1 && EncJogAxis > 5) EncJogAxis = 0;
                        SetEncJogAxis(EncJogAxis);
                    }
                    else
                    {
                        // Outside the axis cycle the key switches between 6, 7 and 0: from 7 it
                        // goes to 0, from 6 to 7, and from anything else to 6.
                        if (EncJogAxis == 7)
                            EncJogAxis = 0;
                        else if (EncJogAxis != 6)
                            EncJogAxis = 6;
                        else
                            EncJogAxis = 7;
                        SetEncJogAxis(EncJogAxis);
                    }
                }
            }


            // MPG Mode
            if (KeyCheckDown(10))
            {
                if (SafetyOK)
                {
                    Temp2++;
                    if (State == 0)
                    {
                        if (THCEmulation)
                        {
                            // With THC emulation the modes run 0, 1, 2, 3 and back to 0; the
                            // LED-selected axis is saved in LEncJogAxis whenever the mode returns
                            // to 0.
                            if (myform.MPGmode >= 3)
                            {
                                LEncJogAxis = GetEncJogAxis();
                                myform.MPGmode = 0;
                            }
                            else myform.MPGmode++;
                        }
                        else
                        {
                            if (myform.MPGmode >= 2)
                            {
                                LEncJogAxis = GetEncJogAxis();
                                myform.MPGmode = 0;
                            }
                            else
                            {
                                Temp1++;
                                // MPGButtonMode 0 steps 0, 1, 2, 0; mode 1 switches between 0 and
                                // 1; mode 2 goes from 0 to 2 and from 1 to 2.
                                if (MPGButtonMode == 0)
                                {
                                    // JOG - 10MPG - 2xMPG - Normal 
                                    myform.MPGmode++;
                                }
                                else if (MPGButtonMode == 1)
                                {
                                    // JOG - 2xMPG - Normal 
                                    myform.MPGmode++;
                                    if (myform.MPGmode == 2)
                                    {
                                        myform.MPGmode = 0;
                                    }
                                }
                                else if (MPGButtonMode == 2)
                                {
                                    // 10MPG - 2xMPG - Normal 
                                    myform.MPGmode++;
                                    if (myform.MPGmode == 1)
                                    {
                                        myform.MPGmode = 2;
                                    }
                                }
                            }
                        }


                        // MPG Normal mode
                        if (myform.MPGmode == 0)
                        {
                            // Only modes 0..2 press a controller button; mode 3 changes the form
                            // mode alone.
                            UC.Callbutton(161);
                        }
                        // MPG Jog mode
                        if (myform.MPGmode == 1)
                        {
                            UC.Callbutton(226);
                        }
                        // MPG 2xMPG mode
                        if (myform.MPGmode == 2)
                        {
                            UC.Callbutton(228);
                        }

                    }
                    else
                    {
                        // While State is not 0, only THC emulation changes the mode, switching
                        // between 0 and 3.
                        if (THCEmulation)
                        {
                            if (myform.MPGmode == 0)
                            {
                                myform.MPGmode = 3;
                            }
                            else
                            {
                                myform.MPGmode = 0;
                            }
                        }
                    }
                }
            }


            // MPG 100% 10% 1%
            if (KeyCheckDown(11))
            {
                if (SafetyOK && State == 0)
                {
                    if (myform.MPGmode == 1)
                    {
                        // In jog mode the key cycles MPGseb through 0..3, which GetMPGSpeed turns
                        // into 100, 10 or 1 percent, or the configured value.
                        MPGseb++;
                        if (MPGseb > 3) MPGseb = 0;
                    }


                    if (myform.MPGmode == 2)
                    {
                        // In 2xMPG mode the button pressed depends on the first lit step LED, and
                        // button 241 is pressed when none of them is lit.
                        if (UC.GetLED(148)) UC.Callbutton(164);
                        else
                            if (UC.GetLED(149)) UC.Callbutton(165);
                        else
                            if (UC.GetLED(150)) UC.Callbutton(166);
                        else
                            if (UC.GetLED(151)) UC.Callbutton(241);
                        else UC.Callbutton(241);
                    }
                }


            } 



            // F1 macro
            if (KeyCheckDown(0))
            {
                // Only positive macro numbers are forwarded, so 0 or a negative value disables the
                // key.
                if (SafetyOK && F1Macro > 0 && F1Macro < int.MaxValue) {
                    UC.Callbutton(F1Macro);
                }
            }

            // F2 macro
            if (KeyCheckDown(1))
            {
                if (SafetyOK && F2Macro > 0 && F2Macro < int.MaxValue)
                {
                    UC.Callbutton(F2Macro);
                }
            }

            // F3 macro
            if (KeyCheckDown(2))
            {
                if (SafetyOK && F3Macro > 0 && F3Macro < int.MaxValue)
                {
                    UC.Callbutton(F3Macro);
                }
            }

            // F4 macro
            if (KeyCheckDown(3))
            {
                if (SafetyOK && F4Macro > 0 && F4Macro < int.MaxValue)
                {
                    UC.Callbutton(F4Macro);
                }
            }

            // F5 macro
            if (KeyCheckDown(4))
            {
                if (SafetyOK && F5Macro > 0 && F5Macro < int.MaxValue)
                {
                    UC.Callbutton(F5Macro);
                }
            }




            // HP-Jog If HP enabled, else Jog
            if (KeyCheckDown(7))
            {
                if (SafetyOK && State == 0)
                {
                    UC.Callbutton(216);
                }
            }

            // HP Jog HP/Jog
            if (KeyCheckDown(12))
            {
                if (SafetyOK)
                {
                    UC.Callbutton(197);
                }
            }

            // M.Stop
            if (KeyCheckDown(13))
            {
                if (SafetyOK && State == 0)
                {
                    UC.Callbutton(113);
                }
            }

            // tool length measurement
            if (KeyCheckDown(15))
            {
                if (SafetyOK && State == 0)
                {
                    if (ProbeBUttonMode == 0)
                    {
                        UC.Callbutton(196);  // ToolLegth 
                    }
                    else
                    {
                        UC.Callbutton(821);
                    }
                }
            }

            // F4 Single step
            if (KeyCheckDown(16))
            {
                if (SafetyOK && State == 0)
                {
                    UC.Callbutton(131);
                }

            }
        }


        /// <summary>
        /// Tests key bit Nyg in the current poll; for example, Nyg 5 tests mask 0x20. Any Nyg above
        /// 19 returns false.
        /// </summary>
        private bool KeyCheck(int Nyg)
        {
            var ret = false;
            if (Nyg > 19) return ret;
            if ((KeyKod & (1L << Nyg)) > 0)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Rising edge: returns true only on the first poll in which the bit is set, then latches
        /// it in KeyKodL. Releasing the key clears the latch. Each key bit is given to only one of
        /// this method and KeyCheckUp, because both update the same latch.
        /// </summary>
        private bool KeyCheckDown(int Nyg)
        {
            var ret = false;

            if (Nyg > 19) return ret;

            if (((KeyKod & (1L << Nyg)) > 0) && ((KeyKodL & (1L << Nyg)) == 0))
            {
                ret = true;
                KeyKodL |= (1L << Nyg);
            }

            if (((KeyKod & (1L << Nyg)) == 0) && ((KeyKodL & (1L << Nyg)) > 0))
            {
                KeyKodL &= ~(1L << Nyg);
            }
            return ret;
        }

        /// <summary>
        /// Falling edge: latches the bit while it is held and returns true on the first poll after
        /// release, when the latch is cleared.
        /// </summary>
        private bool KeyCheckUp(int Nyg)
        {
            var ret = false;
            if (Nyg > 19) return ret;

            if ((KeyKod & (1L << Nyg)) > 0 && (KeyKodL & (1L << Nyg)) == 0)
            {
                KeyKodL |= (1L << Nyg);
            }

            if (((KeyKod & (1L << Nyg)) == 0) && ((KeyKodL & (1L << Nyg)) > 0))
            {
                ret = true;
                KeyKodL &= ~(1L << Nyg);
            }
            return ret;
        }
    }
}
