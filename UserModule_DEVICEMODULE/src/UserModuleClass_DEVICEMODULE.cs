/*
 * Connects one module instance's signals to a single ZALSABEX_DEVICE_MODULE object held in
 * DEV_MOD_S. LogosSplusInitialize creates every digital, analog and string signal, registers each
 * under its index constant, and attaches an OnChange handler to all 29 inputs.
 * LogosSimplSharpInitialize constructs DEV_MOD_S. Each input handler passes the new value
 * unchanged to the matching library method. FunctionMain points 40 library delegates at the *_CB
 * methods, each of which writes exactly one output, and then calls SetName. Nothing is filtered or
 * kept between calls; the only conversion is the narrowing of callback ints to ushort.
 */
using System;
using Crestron.SimplSharp;
using Crestron.Logos.SplusObjects;
using RendaTia;
using System.Runtime;


namespace UserModule_DEVICEMODULE
{
    /// <summary>
    /// Binds one zone's SIMPL signals to a ZALSABEX_DEVICE_MODULE instance. Inputs go to the library
    /// through the *_In methods, and the library reports back through the *_Out delegates, which
    /// write this module's outputs.
    /// </summary>
    public class UserModuleClass_DEVICEMODULE : SplusObject
    {
        /// <summary>
        /// Digital input indices run 0 to 23. LogosSplusInitialize uses each one twice: as the
        /// DigitalInput constructor argument and as the key in m_DigitalInputList. Using the same
        /// constant in both places is what keeps the signal and its list entry in step.
        /// </summary>
        const uint READY__DigitalInput__ = 0;
        const uint STANDBY__DigitalInput__ = 1;
        const uint CONVENIENCESWITCH__DigitalInput__ = 2;
        const uint PLAY__DigitalInput__ = 3;
        const uint PAUSE__DigitalInput__ = 4;
        const uint PLAYPAUSE__DigitalInput__ = 5;
        const uint NEXT__DigitalInput__ = 6;
        const uint PREVIOUS__DigitalInput__ = 7;
        const uint STOP__DigitalInput__ = 8;
        const uint SETSHUFFLEON__DigitalInput__ = 9;
        const uint SETSHUFFLEOFF__DigitalInput__ = 10;
        const uint SETLOOP__DigitalInput__ = 11;
        const uint SETLOOPONE__DigitalInput__ = 12;
        const uint SETLOOPOFF__DigitalInput__ = 13;
        const uint TOGGLESHUFFLE__DigitalInput__ = 14;
        const uint TOGGLELOOP__DigitalInput__ = 15;
        const uint SETAUTORADIOON__DigitalInput__ = 16;
        const uint SETAUTORADIOOFF__DigitalInput__ = 17;
        const uint TOGGLEAUTORADIO__DigitalInput__ = 18;
        const uint VOLUMEUP__DigitalInput__ = 19;
        const uint VOLUMEDOWN__DigitalInput__ = 20;
        const uint MUTE__DigitalInput__ = 21;
        const uint UNMUTE__DigitalInput__ = 22;
        const uint TOGGLEMUTE__DigitalInput__ = 23;
        /// <summary>
        /// Digital output indices have their own sequence, 0 to 19, starting again at zero rather
        /// than following the inputs. They key m_DigitalOutputList in the same way the input
        /// indices key m_DigitalInputList.
        /// </summary>
        const uint ISAVAILABLE_FB__DigitalOutput__ = 0;
        const uint SUPPORTSSTANDBY_FB__DigitalOutput__ = 1;
        const uint SUPPORTSCONVENIENCESWITCH_FB__DigitalOutput__ = 2;
        const uint PLAYING_FB__DigitalOutput__ = 3;
        const uint PAUSED_FB__DigitalOutput__ = 4;
        const uint LOADING_FB__DigitalOutput__ = 5;
        const uint STOPPED_FB__DigitalOutput__ = 6;
        const uint ISNEXTALLOWED_FB__DigitalOutput__ = 7;
        const uint ISPREVIOUSALLOWED_FB__DigitalOutput__ = 8;
        const uint ISPAUSEALLOWED_FB__DigitalOutput__ = 9;
        const uint ISSEEKALLOWED_FB__DigitalOutput__ = 10;
        const uint ISPLAYALLOWED_FB__DigitalOutput__ = 11;
        const uint ISVOLUMEFIXED_FB__DigitalOutput__ = 12;
        const uint SHOWSEEKPOSITION_FB__DigitalOutput__ = 13;
        const uint SHOWLENGTH_FB__DigitalOutput__ = 14;
        const uint ISSHUFFLE_FB__DigitalOutput__ = 15;
        const uint ISLOOP_FB__DigitalOutput__ = 16;
        const uint ISLOOPONE_FB__DigitalOutput__ = 17;
        const uint ISAUTORADIO_FB__DigitalOutput__ = 18;
        const uint ISMUTED_FB__DigitalOutput__ = 19;
        /// <summary>
        /// Analog inputs take 0 to 3 of a sequence that the __AnalogSerialInput__ suffix shares
        /// with the string input. CRPC continues that sequence at 4.
        /// </summary>
        const uint SEEK__AnalogSerialInput__ = 0;
        const uint SEEKNORMALIZED__AnalogSerialInput__ = 1;
        const uint VOLUME__AnalogSerialInput__ = 2;
        const uint VOLUMENORMALIZED__AnalogSerialInput__ = 3;
        /// <summary>
        /// Analog outputs take 0 to 6 of the __AnalogSerialOutput__ sequence. The string outputs
        /// continue it from 7, so inserting an analog output here means renumbering every string
        /// output after it.
        /// </summary>
        const uint LENGTHSECONDS_FB__AnalogSerialOutput__ = 0;
        const uint POSITIONSECONDS_FB__AnalogSerialOutput__ = 1;
        const uint POSITIONNORMALIZED_FB__AnalogSerialOutput__ = 2;
        const uint VOLUMEMIN_FB__AnalogSerialOutput__ = 3;
        const uint VOLUMEMAX_FB__AnalogSerialOutput__ = 4;
        const uint VOLUME_FB__AnalogSerialOutput__ = 5;
        const uint VOLUMENORMALIZED_FB__AnalogSerialOutput__ = 6;
        /// <summary>
        /// The only string input is numbered 4, directly after VOLUMENORMALIZED at 3, rather than
        /// restarting at 0. Analog and string inputs therefore share one run of indices even though
        /// they are registered in separate lists.
        /// </summary>
        const uint CRPC__AnalogSerialInput__ = 4;
        /// <summary>
        /// String outputs continue from 7 through 19, following VOLUMENORMALIZED_FB at 6. There are
        /// 13 of them, matching the 13 SimplSharpString callbacks assigned in FunctionMain.
        /// </summary>
        const uint NAME_FB__AnalogSerialOutput__ = 7;
        const uint ONELINE_FB__AnalogSerialOutput__ = 8;
        const uint TWOLINE_LINE1_FB__AnalogSerialOutput__ = 9;
        const uint TWOLINE_LINE2_FB__AnalogSerialOutput__ = 10;
        const uint THREELINE_LINE1_FB__AnalogSerialOutput__ = 11;
        const uint THREELINE_LINE2_FB__AnalogSerialOutput__ = 12;
        const uint THREELINE_LINE3_FB__AnalogSerialOutput__ = 13;
        const uint LENGTHSERIAL_FB__AnalogSerialOutput__ = 14;
        const uint POSITIONSERIAL_FB__AnalogSerialOutput__ = 15;
        const uint NOWPLAYINGIMAGEURL_FB__AnalogSerialOutput__ = 16;
        const uint PLAYBACKERROR_FB__AnalogSerialOutput__ = 17;
        const uint VOLUMETYPE_FB__AnalogSerialOutput__ = 18;
        const uint CRPC_FB__AnalogSerialOutput__ = 19;

        /// <summary>
        /// The single library object for this module instance. It is created in
        /// LogosSimplSharpInitialize, its delegates are assigned in FunctionMain, and every input
        /// handler calls into it. A handler that runs while it is still null throws, and
        /// ObjectCatchHandler absorbs the exception.
        /// </summary>
        ZALSABEX_DEVICE_MODULE DEV_MOD_S;
        /// <summary>
        /// Command inputs, one for each *_In method taking a ushort. Each is created and wired in
        /// LogosSplusInitialize, and none is read anywhere except in its own OnChange handler.
        /// </summary>
        DigitalInput READY;
        DigitalInput STANDBY;
        DigitalInput CONVENIENCESWITCH;
        DigitalInput PLAY;
        DigitalInput PAUSE;
        DigitalInput PLAYPAUSE;
        DigitalInput NEXT;
        DigitalInput PREVIOUS;
        DigitalInput STOP;
        DigitalInput SETSHUFFLEON;
        DigitalInput SETSHUFFLEOFF;
        DigitalInput SETLOOP;
        DigitalInput SETLOOPONE;
        DigitalInput SETLOOPOFF;
        DigitalInput TOGGLESHUFFLE;
        DigitalInput TOGGLELOOP;
        DigitalInput SETAUTORADIOON;
        DigitalInput SETAUTORADIOOFF;
        DigitalInput TOGGLEAUTORADIO;
        DigitalInput VOLUMEUP;
        DigitalInput VOLUMEDOWN;
        DigitalInput MUTE;
        DigitalInput UNMUTE;
        DigitalInput TOGGLEMUTE;
        
        /// <summary>
        /// Status outputs, written only by the 20 callbacks that take an int. Nothing else in the
        /// class sets them, so they keep their last value until the library calls the matching
        /// delegate again.
        /// </summary>
        DigitalOutput ISAVAILABLE_FB;
        DigitalOutput SUPPORTSSTANDBY_FB;
        DigitalOutput SUPPORTSCONVENIENCESWITCH_FB;
        DigitalOutput PLAYING_FB;
        DigitalOutput PAUSED_FB;
        DigitalOutput LOADING_FB;
        DigitalOutput STOPPED_FB;
        DigitalOutput ISNEXTALLOWED_FB;
        DigitalOutput ISPREVIOUSALLOWED_FB;
        DigitalOutput ISPAUSEALLOWED_FB;
        DigitalOutput ISSEEKALLOWED_FB;
        DigitalOutput ISPLAYALLOWED_FB;
        DigitalOutput ISVOLUMEFIXED_FB;
        DigitalOutput SHOWSEEKPOSITION_FB;
        DigitalOutput SHOWLENGTH_FB;
        DigitalOutput ISSHUFFLE_FB;
        DigitalOutput ISLOOP_FB;
        DigitalOutput ISLOOPONE_FB;
        DigitalOutput ISAUTORADIO_FB;
        DigitalOutput ISMUTED_FB;
        
        /// <summary>
        /// Level inputs. Their IntValue is forwarded as an int to Seek_In, SeekNormalized_In,
        /// Volume_In or VolumeNormalized_In.
        /// </summary>
        AnalogInput SEEK;
        AnalogInput SEEKNORMALIZED;
        AnalogInput VOLUME;
        AnalogInput VOLUMENORMALIZED;
        
        /// <summary>
        /// Level outputs fed by the seven int callbacks. Each incoming int is narrowed to ushort
        /// before it is written.
        /// </summary>
        AnalogOutput LENGTHSECONDS_FB;
        AnalogOutput POSITIONSECONDS_FB;
        AnalogOutput POSITIONNORMALIZED_FB;
        AnalogOutput VOLUMEMIN_FB;
        AnalogOutput VOLUMEMAX_FB;
        AnalogOutput VOLUME_FB;
        AnalogOutput VOLUMENORMALIZED_FB;
        
        /// <summary>
        /// Sized in LogosSplusInitialize to hold up to 65534 characters. Its text goes to CRPC_In,
        /// and the library's replies come back on CRPC_FB.
        /// </summary>
        StringInput CRPC;
        
        /// <summary>
        /// Text outputs. Each is updated through UpdateValue by its own SimplSharpString callback
        /// and by nothing else.
        /// </summary>
        StringOutput NAME_FB;
        StringOutput ONELINE_FB;
        StringOutput TWOLINE_LINE1_FB;
        StringOutput TWOLINE_LINE2_FB;
        StringOutput THREELINE_LINE1_FB;
        StringOutput THREELINE_LINE2_FB;
        StringOutput THREELINE_LINE3_FB;
        StringOutput LENGTHSERIAL_FB;
        StringOutput POSITIONSERIAL_FB;
        StringOutput NOWPLAYINGIMAGEURL_FB;
        StringOutput PLAYBACKERROR_FB;
        StringOutput VOLUMETYPE_FB;
        StringOutput CRPC_FB;


        /// <summary>
        /// Takes an execution context and has an empty body, so calling it changes no signal or
        /// library state.
        /// </summary>
        private void FOO(SplusExecutionContext __context__)
        {
        }

        /// <summary>
        /// Runs on each change of READY. The pattern here repeats in every input handler below:
        /// cast the event info, start a context, forward the value to the library, route any
        /// exception to ObjectCatchHandler, always call ObjectFinallyHandler, then return this.
        /// </summary>
        object READY_OnChange_0(Object __EventInfo__)
        {
            // The cast sits outside the try block. An event info object of another type raises
            // InvalidCastException before the try, so neither ObjectCatchHandler nor
            // ObjectFinallyHandler runs for that call.
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                // The context comes from the event arguments, so every input handler starts its
                // work the same way before touching DEV_MOD_S.
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                // Only the context's SourceCodeLine marker is set here; no signal value or library
                // state changes.
                __context__.SourceCodeLine = 62;
                // The handler runs on both transitions, so Ready_In receives 1 when READY goes
                // high and 0 when it goes low. What each level means is decided inside the
                // library.
                DEV_MOD_S.Ready_In ( (ushort)(READY  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                // An exception thrown by Ready_In, including one caused by DEV_MOD_S still being
                // null, is handed to ObjectCatchHandler and not rethrown. The method still reaches
                // the return below.
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                // Runs after both success and failure, and receives the same event arguments that
                // started the context.
                ObjectFinallyHandler( __eventArgs__ );
                }
            // Returns the module itself. InputChangeHandlerWrapper wraps a method with an object
            // result, so every handler ends this way.
            return this;
            
        }

        /// <summary>
        /// Forwards each STANDBY transition to StandBy_In, sending 1 when the input rises and 0
        /// when it falls. Whether standby is honoured at all is reported back separately through
        /// SUPPORTSSTANDBY_CB.
        /// </summary>
        object STANDBY_OnChange_1(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 67;
                DEV_MOD_S.StandBy_In ( (ushort)(STANDBY  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Sends the CONVENIENCESWITCH level to ConvenienceSwitch_In on every change. Support for
        /// it is reported back on SUPPORTSCONVENIENCESWITCH_FB, which this handler neither reads
        /// nor checks first.
        /// </summary>
        object CONVENIENCESWITCH_OnChange_2(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 72;
                DEV_MOD_S.ConvenienceSwitch_In ( (ushort)(CONVENIENCESWITCH  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Passes PLAY's new level to Play_In. ISPLAYALLOWED_FB is not consulted before the call,
        /// so any refusal of the command has to come from the library.
        /// </summary>
        object PLAY_OnChange_3(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 77;
                DEV_MOD_S.Play_In ( (ushort)(PLAY  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Passes PAUSE's new level to Pause_In on both edges, without consulting ISPAUSEALLOWED_FB
        /// first.
        /// </summary>
        object PAUSE_OnChange_4(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 82;
                DEV_MOD_S.Pause_In ( (ushort)(PAUSE  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Sends PLAYPAUSE's level to PlayPause_In. This input is wired separately from PLAY and
        /// PAUSE, so pulsing it produces a call to PlayPause_In only.
        /// </summary>
        object PLAYPAUSE_OnChange_5(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 87;
                DEV_MOD_S.PlayPause_In ( (ushort)(PLAYPAUSE  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Sends NEXT's level to Next_In on each edge. A pulse of NEXT therefore reaches the
        /// library as a 1 followed by a 0.
        /// </summary>
        object NEXT_OnChange_6(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 92;
                DEV_MOD_S.Next_In ( (ushort)(NEXT  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Sends PREVIOUS's level to Previous_In on each edge, independent of the value shown on
        /// ISPREVIOUSALLOWED_FB.
        /// </summary>
        object PREVIOUS_OnChange_7(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 97;
                DEV_MOD_S.Previous_In ( (ushort)(PREVIOUS  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Passes STOP's level to Stop_In. The stopped state comes back only through STOPPED_CB and
        /// is not set here.
        /// </summary>
        object STOP_OnChange_8(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 102;
                DEV_MOD_S.Stop_In ( (ushort)(STOP  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Forwards SETSHUFFLEON to SetShuffleOn_In. The shuffle indicator ISSHUFFLE_FB changes
        /// only when the library calls ISSHUFFLE_CB, not as a direct result of this input.
        /// </summary>
        object SETSHUFFLEON_OnChange_9(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 107;
                DEV_MOD_S.SetShuffleOn_In ( (ushort)(SETSHUFFLEON  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Forwards SETSHUFFLEOFF to SetShuffleOff_In. It is wired independently of SETSHUFFLEON,
        /// so raising both inputs sends both calls in whatever order the changes arrive.
        /// </summary>
        object SETSHUFFLEOFF_OnChange_10(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 112;
                DEV_MOD_S.SetShuffleOff_In ( (ushort)(SETSHUFFLEOFF  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Forwards SETLOOP to SetLoop_In. The three loop inputs each have their own library
        /// method, and none of them clears the others here.
        /// </summary>
        object SETLOOP_OnChange_11(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 117;
                DEV_MOD_S.SetLoop_In ( (ushort)(SETLOOP  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Forwards SETLOOPONE to SetLoopOne_In. Its state returns on ISLOOPONE_FB, which is
        /// separate from ISLOOP_FB.
        /// </summary>
        object SETLOOPONE_OnChange_12(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 122;
                DEV_MOD_S.SetLoopOne_In ( (ushort)(SETLOOPONE  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Forwards SETLOOPOFF to SetLoopOff_In on both edges of the input.
        /// </summary>
        object SETLOOPOFF_OnChange_13(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 127;
                DEV_MOD_S.SetLoopOff_In ( (ushort)(SETLOOPOFF  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Sends TOGGLESHUFFLE's level to ToggleShuffle_In. The toggle state is held only by the
        /// library, because this class keeps no record of whether shuffle is on.
        /// </summary>
        object TOGGLESHUFFLE_OnChange_14(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 132;
                DEV_MOD_S.ToggleShuffle_In ( (ushort)(TOGGLESHUFFLE  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Sends TOGGLELOOP's level to ToggleLoop_In. The resulting state is reported back through
        /// ISLOOP_CB and ISLOOPONE_CB.
        /// </summary>
        object TOGGLELOOP_OnChange_15(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 137;
                DEV_MOD_S.ToggleLoop_In ( (ushort)(TOGGLELOOP  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Forwards SETAUTORADIOON to SetAutoRadioOn_In. The matching indicator is ISAUTORADIO_FB.
        /// </summary>
        object SETAUTORADIOON_OnChange_16(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 142;
                DEV_MOD_S.SetAutoRadioOn_In ( (ushort)(SETAUTORADIOON  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Forwards SETAUTORADIOOFF to SetAutoRadioOff_In on each change of the input.
        /// </summary>
        object SETAUTORADIOOFF_OnChange_17(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 147;
                DEV_MOD_S.SetAutoRadioOff_In ( (ushort)(SETAUTORADIOOFF  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Forwards TOGGLEAUTORADIO to ToggleAutoRadio_In. No autoradio state is held on this side.
        /// </summary>
        object TOGGLEAUTORADIO_OnChange_18(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 152;
                DEV_MOD_S.ToggleAutoRadio_In ( (ushort)(TOGGLEAUTORADIO  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// VolumeUp_In gets 1 when VOLUMEUP rises and 0 when it falls. Any repeat-while-held
        /// behaviour must come from the library, because this handler runs only on the two edges.
        /// </summary>
        object VOLUMEUP_OnChange_19(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 157;
                DEV_MOD_S.VolumeUp_In ( (ushort)(VOLUMEUP  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// VolumeDown_In is called on both edges of VOLUMEDOWN, exactly as VolumeUp_In is for
        /// VOLUMEUP.
        /// </summary>
        object VOLUMEDOWN_OnChange_20(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 162;
                DEV_MOD_S.VolumeDown_In ( (ushort)(VOLUMEDOWN  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Forwards MUTE to Mute_In. The mute indicator returns only through ISMUTED_CB.
        /// </summary>
        object MUTE_OnChange_21(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 167;
                DEV_MOD_S.Mute_In ( (ushort)(MUTE  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Forwards UNMUTE to Unmute_In on both edges.
        /// </summary>
        object UNMUTE_OnChange_22(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 172;
                DEV_MOD_S.Unmute_In ( (ushort)(UNMUTE  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Forwards TOGGLEMUTE to ToggleMute_In. Which way the toggle goes is decided by the
        /// library's own mute state.
        /// </summary>
        object TOGGLEMUTE_OnChange_23(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 177;
                DEV_MOD_S.ToggleMute_In ( (ushort)(TOGGLEMUTE  .Value)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Called by the library through IsAvailable_Out. The context comes from
        /// SplusSimplSharpDelegateThreadStartCode, not from event arguments. The try has no catch,
        /// so an exception here runs ObjectFinallyHandler and then propagates back into the
        /// library's call. Every *_CB method below has the same shape.
        /// </summary>
        public void ISAVAILABLE_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 182;
                // The int-to-ushort cast is unchecked by default, so out-of-range values wrap
                // instead of failing. For example, 65536 becomes 0 and -1 becomes 65535.
                ISAVAILABLE_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                // Takes no arguments, unlike the input handlers' version, because no event
                // arguments exist for a call that starts in the library.
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Writes the library's standby-support flag to SUPPORTSSTANDBY_FB. An int of 65536 would wrap
    /// to 0 and drive the output low.
    /// </summary>
    public void SUPPORTSSTANDBY_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 187;
                SUPPORTSSTANDBY_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Copies the library's convenience-switch support flag to SUPPORTSCONVENIENCESWITCH_FB.
    /// </summary>
    public void SUPPORTSCONVENIENCESWITCH_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 192;
                SUPPORTSCONVENIENCESWITCH_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Sets PLAYING_FB. The four transport outputs (playing, paused, loading, stopped) are written
    /// by separate callbacks, so this class does not enforce that only one of them is high.
    /// </summary>
    public void PLAYING_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 197;
                PLAYING_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Sets PAUSED_FB from the library. It is independent of PLAYING_CB and may be called on its
    /// own.
    /// </summary>
    public void PAUSED_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 202;
                PAUSED_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Sets LOADING_FB with the narrowed value of I.
    /// </summary>
    public void LOADING_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 207;
                LOADING_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Sets STOPPED_FB, using the same unchecked narrowing as the other int callbacks.
    /// </summary>
    public void STOPPED_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 212;
                STOPPED_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Shows whether the library permits next. It is display only: NEXT_OnChange_6 forwards presses
    /// regardless of this value.
    /// </summary>
    public void ISNEXTALLOWED_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 217;
                ISNEXTALLOWED_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Shows the previous-permitted flag on ISPREVIOUSALLOWED_FB.
    /// </summary>
    public void ISPREVIOUSALLOWED_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 222;
                ISPREVIOUSALLOWED_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Shows the pause-permitted flag on ISPAUSEALLOWED_FB.
    /// </summary>
    public void ISPAUSEALLOWED_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 227;
                ISPAUSEALLOWED_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Wired to the library's IsSeekallowed_Out delegate (the name is spelled that way there) and
    /// drives ISSEEKALLOWED_FB.
    /// </summary>
    public void ISSEEKALLOWED_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 232;
                ISSEEKALLOWED_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Shows the play-permitted flag. PLAY_OnChange_3 does not consult it.
    /// </summary>
    public void ISPLAYALLOWED_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 237;
                ISPLAYALLOWED_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Shows whether volume is fixed. VOLUME and the volume buttons are still forwarded whatever
    /// this value is.
    /// </summary>
    public void ISVOLUMEFIXED_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 242;
                ISVOLUMEFIXED_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Sets SHOWSEEKPOSITION_FB from the library.
    /// </summary>
    public void SHOWSEEKPOSITION_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 247;
                SHOWSEEKPOSITION_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Sets SHOWLENGTH_FB from the library.
    /// </summary>
    public void SHOWLENGTH_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 252;
                SHOWLENGTH_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Reports shuffle state after any shuffle command, or after whatever else the library reacts
    /// to.
    /// </summary>
    public void ISSHUFFLE_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 257;
                ISSHUFFLE_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Reports the loop state on ISLOOP_FB.
    /// </summary>
    public void ISLOOP_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 262;
                ISLOOP_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Reports the loop-one state on ISLOOPONE_FB, which is separate from ISLOOP_FB.
    /// </summary>
    public void ISLOOPONE_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 267;
                ISLOOPONE_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Reports the autoradio state on ISAUTORADIO_FB.
    /// </summary>
    public void ISAUTORADIO_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 272;
                ISAUTORADIO_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Reports the mute state on ISMUTED_FB after MUTE, UNMUTE or TOGGLEMUTE, or after any change
    /// the library detects itself.
    /// </summary>
    public void ISMUTED_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 277;
                ISMUTED_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Runs on each change of SEEK and passes its IntValue to Seek_In. Catch and finally behave as
    /// in the digital handlers.
    /// </summary>
    object SEEK_OnChange_24(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 282;
                DEV_MOD_S.Seek_In ( (int)(SEEK  .IntValue)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Passes SEEKNORMALIZED's IntValue to SeekNormalized_In. It is separate from SEEK, so the
        /// library receives whichever one was changed.
        /// </summary>
        object SEEKNORMALIZED_OnChange_25(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 287;
                DEV_MOD_S.SeekNormalized_In ( (int)(SEEKNORMALIZED  .IntValue)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Passes VOLUME's IntValue to Volume_In on every change. No clamping to VOLUMEMIN_FB or
        /// VOLUMEMAX_FB happens here.
        /// </summary>
        object VOLUME_OnChange_26(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 292;
                DEV_MOD_S.Volume_In ( (int)(VOLUME  .IntValue)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Passes VOLUMENORMALIZED's IntValue to VolumeNormalized_In, independently of VOLUME.
        /// </summary>
        object VOLUMENORMALIZED_OnChange_27(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 297;
                DEV_MOD_S.VolumeNormalized_In ( (int)(VOLUMENORMALIZED  .IntValue)) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Writes the track length to LENGTHSECONDS_FB. A length above 65535 wraps: 70000 seconds
        /// shows as 70000 − 65536 = 4464.
        /// </summary>
        public void LENGTHSECONDS_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 302;
                LENGTHSECONDS_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Writes the current position to POSITIONSECONDS_FB, with the same wrap above 65535 as the
    /// length.
    /// </summary>
    public void POSITIONSECONDS_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 307;
                POSITIONSECONDS_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Writes the normalized position to POSITIONNORMALIZED_FB after unchecked narrowing.
    /// </summary>
    public void POSITIONNORMALIZED_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 312;
                POSITIONNORMALIZED_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// A negative minimum from the library wraps on the cast. For example, -80 is written as 65536
    /// − 80 = 65456.
    /// </summary>
    public void VOLUMEMIN_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 317;
                VOLUMEMIN_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Writes the maximum volume to VOLUMEMAX_FB.
    /// </summary>
    public void VOLUMEMAX_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 322;
                VOLUMEMAX_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Writes the current volume to VOLUME_FB. This is the library's report, not an echo of the
    /// VOLUME input.
    /// </summary>
    public void VOLUME_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 327;
                VOLUME_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Writes the normalized volume to VOLUMENORMALIZED_FB.
    /// </summary>
    public void VOLUMENORMALIZED_CB(int I)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 332;
                VOLUMENORMALIZED_FB  .Value = (ushort) ( I ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Runs on each change of CRPC and passes its text, converted with ToSimplSharpString, to
    /// CRPC_In. Exceptions go to ObjectCatchHandler.
    /// </summary>
    object CRPC_OnChange_28(Object __EventInfo__)
        {
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
                __context__.SourceCodeLine = 342;
                DEV_MOD_S.CRPC_In ( CRPC  .ToSimplSharpString() ) ; 
            }
            catch(Exception ObjectCatchException)
            {
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( __eventArgs__ );
                }
            return this;
            
        }

        /// <summary>
        /// Sets NAME_FB from the library's SimplSharpString. Like the other callbacks, it has no
        /// catch, so a failure propagates back to the library after ObjectFinallyHandler.
        /// </summary>
        public void NAME_CB(SimplSharpString S)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 347;
                // UpdateValue receives the plain string produced by S.ToString().
                NAME_FB  .UpdateValue ( S .ToString() ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Sets the one-line text from the library.
    /// </summary>
    public void ONELINE_CB(SimplSharpString S)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 352;
                ONELINE_FB  .UpdateValue ( S .ToString() ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Sets the first line of the two-line text.
    /// </summary>
    public void TWOLINE_LINE1_CB(SimplSharpString S)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 357;
                TWOLINE_LINE1_FB  .UpdateValue ( S .ToString() ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Sets the second line of the two-line text.
    /// </summary>
    public void TWOLINE_LINE2_CB(SimplSharpString S)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 362;
                TWOLINE_LINE2_FB  .UpdateValue ( S .ToString() ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Sets the first line of the three-line text.
    /// </summary>
    public void THREELINE_LINE1_CB(SimplSharpString S)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 367;
                THREELINE_LINE1_FB  .UpdateValue ( S .ToString() ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Sets the second line of the three-line text.
    /// </summary>
    public void THREELINE_LINE2_CB(SimplSharpString S)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 372;
                THREELINE_LINE2_FB  .UpdateValue ( S .ToString() ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Sets the third line of the three-line text.
    /// </summary>
    public void THREELINE_LINE3_CB(SimplSharpString S)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 377;
                THREELINE_LINE3_FB  .UpdateValue ( S .ToString() ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Writes the length as text. It is separate from the numeric LENGTHSECONDS_FB, which is
    /// narrowed to ushort.
    /// </summary>
    public void LENGTHSERIAL_CB(SimplSharpString S)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 382;
                LENGTHSERIAL_FB  .UpdateValue ( S .ToString() ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Writes the position as text, alongside the numeric POSITIONSECONDS_FB.
    /// </summary>
    public void POSITIONSERIAL_CB(SimplSharpString S)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 387;
                POSITIONSERIAL_FB  .UpdateValue ( S .ToString() ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Writes the image URL string supplied by the library.
    /// </summary>
    public void NOWPLAYINGIMAGEURL_CB(SimplSharpString S)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 392;
                NOWPLAYINGIMAGEURL_FB  .UpdateValue ( S .ToString() ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Writes the playback error text supplied by the library.
    /// </summary>
    public void PLAYBACKERROR_CB(SimplSharpString S)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 397;
                PLAYBACKERROR_FB  .UpdateValue ( S .ToString() ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Writes the volume type text supplied by the library.
    /// </summary>
    public void VOLUMETYPE_CB(SimplSharpString S)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 402;
                VOLUMETYPE_FB  .UpdateValue ( S .ToString() ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Carries CRPC text from the library back out, completing the round trip that CRPC_OnChange_28
    /// starts.
    /// </summary>
    public void CRPC_CB(SimplSharpString S)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 407;
                CRPC_FB  .UpdateValue ( S .ToString() ) ; 
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            
        }
    
    /// <summary>
    /// Assigns all 40 library delegates to this module's callbacks, then calls SetName. It depends
    /// on DEV_MOD_S having been constructed in LogosSimplSharpInitialize. Returns the argument it
    /// was given.
    /// </summary>
    public override object FunctionMain (  object __obj__ ) 
        { 
            try
            {
                SplusExecutionContext __context__ = SplusFunctionMainStartCode();
                __context__.SourceCodeLine = 419;
                // If DEV_MOD_S is null, this first assignment throws and the catch below takes
                // over. In that case no delegate is wired, and the outputs never update.
                DEV_MOD_S.IsAvailable_Out = ISAVAILABLE_CB;
                __context__.SourceCodeLine = 420;
                DEV_MOD_S.SupportsStandby_Out = SUPPORTSSTANDBY_CB;
                __context__.SourceCodeLine = 421;
                DEV_MOD_S.SupportsConvenienceSwitch_Out = SUPPORTSCONVENIENCESWITCH_CB;
                __context__.SourceCodeLine = 422;
                DEV_MOD_S.Playing_Out = PLAYING_CB;
                __context__.SourceCodeLine = 423;
                DEV_MOD_S.Paused_Out = PAUSED_CB;
                __context__.SourceCodeLine = 424;
                DEV_MOD_S.Loading_Out = LOADING_CB;
                __context__.SourceCodeLine = 425;
                DEV_MOD_S.Stopped_Out = STOPPED_CB;
                __context__.SourceCodeLine = 426;
                DEV_MOD_S.IsNextAllowed_Out = ISNEXTALLOWED_CB;
                __context__.SourceCodeLine = 427;
                DEV_MOD_S.IsPreviousAllowed_Out = ISPREVIOUSALLOWED_CB;
                __context__.SourceCodeLine = 428;
                DEV_MOD_S.IsPauseAllowed_Out = ISPAUSEALLOWED_CB;
                __context__.SourceCodeLine = 429;
                // IsSeekallowed_Out is the delegate's name as spelled on the library side, paired
                // here with ISSEEKALLOWED_CB.
                DEV_MOD_S.IsSeekallowed_Out = ISSEEKALLOWED_CB;
                __context__.SourceCodeLine = 430;
                DEV_MOD_S.IsPlayAllowed_Out = ISPLAYALLOWED_CB;
                __context__.SourceCodeLine = 431;
                DEV_MOD_S.IsVolumeFixed_Out = ISVOLUMEFIXED_CB;
                __context__.SourceCodeLine = 432;
                DEV_MOD_S.ShowSeekPosition_Out = SHOWSEEKPOSITION_CB;
                __context__.SourceCodeLine = 433;
                DEV_MOD_S.ShowLength_Out = SHOWLENGTH_CB;
                __context__.SourceCodeLine = 434;
                DEV_MOD_S.IsShuffle_Out = ISSHUFFLE_CB;
                __context__.SourceCodeLine = 435;
                DEV_MOD_S.IsLoop_Out = ISLOOP_CB;
                __context__.SourceCodeLine = 436;
                DEV_MOD_S.IsLoopOne_Out = ISLOOPONE_CB;
                __context__.SourceCodeLine = 437;
                DEV_MOD_S.IsAutoRadio_Out = ISAUTORADIO_CB;
                __context__.SourceCodeLine = 438;
                DEV_MOD_S.IsMuted_Out = ISMUTED_CB;
                __context__.SourceCodeLine = 439;
                // From here the seven int callbacks feed the analog outputs rather than digital
                // ones. Both groups use the same int signature.
                DEV_MOD_S.LengthSeconds_Out = LENGTHSECONDS_CB;
                __context__.SourceCodeLine = 440;
                DEV_MOD_S.PositionSeconds_Out = POSITIONSECONDS_CB;
                __context__.SourceCodeLine = 441;
                DEV_MOD_S.PositionNormalized_Out = POSITIONNORMALIZED_CB;
                __context__.SourceCodeLine = 442;
                DEV_MOD_S.VolumeMin_Out = VOLUMEMIN_CB;
                __context__.SourceCodeLine = 443;
                DEV_MOD_S.VolumeMax_Out = VOLUMEMAX_CB;
                __context__.SourceCodeLine = 444;
                DEV_MOD_S.Volume_Out = VOLUME_CB;
                __context__.SourceCodeLine = 445;
                DEV_MOD_S.VolumeNormalized_Out = VOLUMENORMALIZED_CB;
                __context__.SourceCodeLine = 446;
                // The 13 SimplSharpString callbacks begin here, one for each string output.
                DEV_MOD_S.Name_Out = NAME_CB;
                __context__.SourceCodeLine = 447;
                DEV_MOD_S.OneLine_Out = ONELINE_CB;
                __context__.SourceCodeLine = 448;
                DEV_MOD_S.TwoLine_Line1_Out = TWOLINE_LINE1_CB;
                __context__.SourceCodeLine = 449;
                DEV_MOD_S.TwoLine_Line2_Out = TWOLINE_LINE2_CB;
                __context__.SourceCodeLine = 450;
                DEV_MOD_S.ThreeLine_Line1_Out = THREELINE_LINE1_CB;
                __context__.SourceCodeLine = 451;
                DEV_MOD_S.ThreeLine_Line2_Out = THREELINE_LINE2_CB;
                __context__.SourceCodeLine = 452;
                DEV_MOD_S.ThreeLine_Line3_Out = THREELINE_LINE3_CB;
                __context__.SourceCodeLine = 453;
                DEV_MOD_S.LengthSerial_Out = LENGTHSERIAL_CB;
                __context__.SourceCodeLine = 454;
                DEV_MOD_S.PositionSerial_Out = POSITIONSERIAL_CB;
                __context__.SourceCodeLine = 455;
                DEV_MOD_S.NowPlayingImageUrl_Out = NOWPLAYINGIMAGEURL_CB;
                __context__.SourceCodeLine = 456;
                DEV_MOD_S.PlayBackError_Out = PLAYBACKERROR_CB;
                __context__.SourceCodeLine = 457;
                DEV_MOD_S.VolumeType_Out = VOLUMETYPE_CB;
                __context__.SourceCodeLine = 458;
                DEV_MOD_S.CRPC_Out = CRPC_CB;
                __context__.SourceCodeLine = 460;
                // SetName comes after every delegate, so any *_Out the library raises during
                // SetName already has a target. It passes the instance name and the reference
                // name, in that order.
                DEV_MOD_S.SetName ( GetSymbolInstanceName().ToString() , GetSymbolReferenceName().ToString() ) ; 
                
                
            }
            catch(Exception ObjectCatchException)
            {
                // An exception partway through leaves the remaining delegates unassigned and skips
                // SetName. The exception itself is absorbed here.
                ObjectCatchHandler(ObjectCatchException);
            }
            finally
            {
                ObjectFinallyHandler( );
                }
            // The same object passed in is handed back.
            return __obj__; 
        }
        
        
        /// <summary>
        /// Assigned in LogosSplusInitialize and then exposed through NVRAM.
        /// </summary>
        SplusNVRAM _SplusNVRAM = null;
        
        /// <summary>
        /// Declares no fields, so there is nothing for it to persist.
        /// </summary>
        [SplusStruct(-1, true, false)]
        public class SplusNVRAM : SplusStructureBase
        {
        
            /// <summary>
            /// The only constructor. It passes the owning module to the base.
            /// </summary>
            public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
            
            
            
                    
        }
        
        /// <summary>
        /// Builds every signal, registers each in its type's list under its index constant, and
        /// then attaches the input handlers. The handlers are added last because each Add
        /// dereferences a signal that must already exist.
        /// </summary>
        public override void LogosSplusInitialize()
        {
            // The NVRAM holder is created first and finalized at the end, through
            // PopulateCustomAttributeList and the NVRAM assignment.
            _SplusNVRAM = new SplusNVRAM(this);
                // Each input is created with its index and this module, then added under the same
                // index. The 24 digital inputs follow in index order.
                READY = new Crestron.Logos.SplusObjects.DigitalInput( READY__DigitalInput__, this );
            m_DigitalInputList.Add( READY__DigitalInput__, READY );
            
            STANDBY = new Crestron.Logos.SplusObjects.DigitalInput( STANDBY__DigitalInput__, this );
            m_DigitalInputList.Add( STANDBY__DigitalInput__, STANDBY );
            
            CONVENIENCESWITCH = new Crestron.Logos.SplusObjects.DigitalInput( CONVENIENCESWITCH__DigitalInput__, this );
            m_DigitalInputList.Add( CONVENIENCESWITCH__DigitalInput__, CONVENIENCESWITCH );
            
            PLAY = new Crestron.Logos.SplusObjects.DigitalInput( PLAY__DigitalInput__, this );
            m_DigitalInputList.Add( PLAY__DigitalInput__, PLAY );
            
            PAUSE = new Crestron.Logos.SplusObjects.DigitalInput( PAUSE__DigitalInput__, this );
            m_DigitalInputList.Add( PAUSE__DigitalInput__, PAUSE );
            
            PLAYPAUSE = new Crestron.Logos.SplusObjects.DigitalInput( PLAYPAUSE__DigitalInput__, this );
            m_DigitalInputList.Add( PLAYPAUSE__DigitalInput__, PLAYPAUSE );
            
            NEXT = new Crestron.Logos.SplusObjects.DigitalInput( NEXT__DigitalInput__, this );
            m_DigitalInputList.Add( NEXT__DigitalInput__, NEXT );
            
            PREVIOUS = new Crestron.Logos.SplusObjects.DigitalInput( PREVIOUS__DigitalInput__, this );
            m_DigitalInputList.Add( PREVIOUS__DigitalInput__, PREVIOUS );
            
            STOP = new Crestron.Logos.SplusObjects.DigitalInput( STOP__DigitalInput__, this );
            m_DigitalInputList.Add( STOP__DigitalInput__, STOP );
            
            SETSHUFFLEON = new Crestron.Logos.SplusObjects.DigitalInput( SETSHUFFLEON__DigitalInput__, this );
            m_DigitalInputList.Add( SETSHUFFLEON__DigitalInput__, SETSHUFFLEON );
            
            SETSHUFFLEOFF = new Crestron.Logos.SplusObjects.DigitalInput( SETSHUFFLEOFF__DigitalInput__, this );
            m_DigitalInputList.Add( SETSHUFFLEOFF__DigitalInput__, SETSHUFFLEOFF );
            
            SETLOOP = new Crestron.Logos.SplusObjects.DigitalInput( SETLOOP__DigitalInput__, this );
            m_DigitalInputList.Add( SETLOOP__DigitalInput__, SETLOOP );
            
            SETLOOPONE = new Crestron.Logos.SplusObjects.DigitalInput( SETLOOPONE__DigitalInput__, this );
            m_DigitalInputList.Add( SETLOOPONE__DigitalInput__, SETLOOPONE );
            
            SETLOOPOFF = new Crestron.Logos.SplusObjects.DigitalInput( SETLOOPOFF__DigitalInput__, this );
            m_DigitalInputList.Add( SETLOOPOFF__DigitalInput__, SETLOOPOFF );
            
            TOGGLESHUFFLE = new Crestron.Logos.SplusObjects.DigitalInput( TOGGLESHUFFLE__DigitalInput__, this );
            m_DigitalInputList.Add( TOGGLESHUFFLE__DigitalInput__, TOGGLESHUFFLE );
            
            TOGGLELOOP = new Crestron.Logos.SplusObjects.DigitalInput( TOGGLELOOP__DigitalInput__, this );
            m_DigitalInputList.Add( TOGGLELOOP__DigitalInput__, TOGGLELOOP );
            
            SETAUTORADIOON = new Crestron.Logos.SplusObjects.DigitalInput( SETAUTORADIOON__DigitalInput__, this );
            m_DigitalInputList.Add( SETAUTORADIOON__DigitalInput__, SETAUTORADIOON );
            
            SETAUTORADIOOFF = new Crestron.Logos.SplusObjects.DigitalInput( SETAUTORADIOOFF__DigitalInput__, this );
            m_DigitalInputList.Add( SETAUTORADIOOFF__DigitalInput__, SETAUTORADIOOFF );
            
            TOGGLEAUTORADIO = new Crestron.Logos.SplusObjects.DigitalInput( TOGGLEAUTORADIO__DigitalInput__, this );
            m_DigitalInputList.Add( TOGGLEAUTORADIO__DigitalInput__, TOGGLEAUTORADIO );
            
            VOLUMEUP = new Crestron.Logos.SplusObjects.DigitalInput( VOLUMEUP__DigitalInput__, this );
            m_DigitalInputList.Add( VOLUMEUP__DigitalInput__, VOLUMEUP );
            
            VOLUMEDOWN = new Crestron.Logos.SplusObjects.DigitalInput( VOLUMEDOWN__DigitalInput__, this );
            m_DigitalInputList.Add( VOLUMEDOWN__DigitalInput__, VOLUMEDOWN );
            
            MUTE = new Crestron.Logos.SplusObjects.DigitalInput( MUTE__DigitalInput__, this );
            m_DigitalInputList.Add( MUTE__DigitalInput__, MUTE );
            
            UNMUTE = new Crestron.Logos.SplusObjects.DigitalInput( UNMUTE__DigitalInput__, this );
            m_DigitalInputList.Add( UNMUTE__DigitalInput__, UNMUTE );
            
            TOGGLEMUTE = new Crestron.Logos.SplusObjects.DigitalInput( TOGGLEMUTE__DigitalInput__, this );
            m_DigitalInputList.Add( TOGGLEMUTE__DigitalInput__, TOGGLEMUTE );
            
            // The 20 digital outputs are registered in m_DigitalOutputList. Only the *_CB methods
            // write to them afterwards.
            ISAVAILABLE_FB = new Crestron.Logos.SplusObjects.DigitalOutput( ISAVAILABLE_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( ISAVAILABLE_FB__DigitalOutput__, ISAVAILABLE_FB );
            
            SUPPORTSSTANDBY_FB = new Crestron.Logos.SplusObjects.DigitalOutput( SUPPORTSSTANDBY_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( SUPPORTSSTANDBY_FB__DigitalOutput__, SUPPORTSSTANDBY_FB );
            
            SUPPORTSCONVENIENCESWITCH_FB = new Crestron.Logos.SplusObjects.DigitalOutput( SUPPORTSCONVENIENCESWITCH_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( SUPPORTSCONVENIENCESWITCH_FB__DigitalOutput__, SUPPORTSCONVENIENCESWITCH_FB );
            
            PLAYING_FB = new Crestron.Logos.SplusObjects.DigitalOutput( PLAYING_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( PLAYING_FB__DigitalOutput__, PLAYING_FB );
            
            PAUSED_FB = new Crestron.Logos.SplusObjects.DigitalOutput( PAUSED_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( PAUSED_FB__DigitalOutput__, PAUSED_FB );
            
            LOADING_FB = new Crestron.Logos.SplusObjects.DigitalOutput( LOADING_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( LOADING_FB__DigitalOutput__, LOADING_FB );
            
            STOPPED_FB = new Crestron.Logos.SplusObjects.DigitalOutput( STOPPED_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( STOPPED_FB__DigitalOutput__, STOPPED_FB );
            
            ISNEXTALLOWED_FB = new Crestron.Logos.SplusObjects.DigitalOutput( ISNEXTALLOWED_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( ISNEXTALLOWED_FB__DigitalOutput__, ISNEXTALLOWED_FB );
            
            ISPREVIOUSALLOWED_FB = new Crestron.Logos.SplusObjects.DigitalOutput( ISPREVIOUSALLOWED_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( ISPREVIOUSALLOWED_FB__DigitalOutput__, ISPREVIOUSALLOWED_FB );
            
            ISPAUSEALLOWED_FB = new Crestron.Logos.SplusObjects.DigitalOutput( ISPAUSEALLOWED_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( ISPAUSEALLOWED_FB__DigitalOutput__, ISPAUSEALLOWED_FB );
            
            ISSEEKALLOWED_FB = new Crestron.Logos.SplusObjects.DigitalOutput( ISSEEKALLOWED_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( ISSEEKALLOWED_FB__DigitalOutput__, ISSEEKALLOWED_FB );
            
            ISPLAYALLOWED_FB = new Crestron.Logos.SplusObjects.DigitalOutput( ISPLAYALLOWED_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( ISPLAYALLOWED_FB__DigitalOutput__, ISPLAYALLOWED_FB );
            
            ISVOLUMEFIXED_FB = new Crestron.Logos.SplusObjects.DigitalOutput( ISVOLUMEFIXED_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( ISVOLUMEFIXED_FB__DigitalOutput__, ISVOLUMEFIXED_FB );
            
            SHOWSEEKPOSITION_FB = new Crestron.Logos.SplusObjects.DigitalOutput( SHOWSEEKPOSITION_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( SHOWSEEKPOSITION_FB__DigitalOutput__, SHOWSEEKPOSITION_FB );
            
            SHOWLENGTH_FB = new Crestron.Logos.SplusObjects.DigitalOutput( SHOWLENGTH_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( SHOWLENGTH_FB__DigitalOutput__, SHOWLENGTH_FB );
            
            ISSHUFFLE_FB = new Crestron.Logos.SplusObjects.DigitalOutput( ISSHUFFLE_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( ISSHUFFLE_FB__DigitalOutput__, ISSHUFFLE_FB );
            
            ISLOOP_FB = new Crestron.Logos.SplusObjects.DigitalOutput( ISLOOP_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( ISLOOP_FB__DigitalOutput__, ISLOOP_FB );
            
            ISLOOPONE_FB = new Crestron.Logos.SplusObjects.DigitalOutput( ISLOOPONE_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( ISLOOPONE_FB__DigitalOutput__, ISLOOPONE_FB );
            
            ISAUTORADIO_FB = new Crestron.Logos.SplusObjects.DigitalOutput( ISAUTORADIO_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( ISAUTORADIO_FB__DigitalOutput__, ISAUTORADIO_FB );
            
            ISMUTED_FB = new Crestron.Logos.SplusObjects.DigitalOutput( ISMUTED_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( ISMUTED_FB__DigitalOutput__, ISMUTED_FB );
            
            // Analog inputs 0 to 3 go into m_AnalogInputList.
            SEEK = new Crestron.Logos.SplusObjects.AnalogInput( SEEK__AnalogSerialInput__, this );
            m_AnalogInputList.Add( SEEK__AnalogSerialInput__, SEEK );
            
            SEEKNORMALIZED = new Crestron.Logos.SplusObjects.AnalogInput( SEEKNORMALIZED__AnalogSerialInput__, this );
            m_AnalogInputList.Add( SEEKNORMALIZED__AnalogSerialInput__, SEEKNORMALIZED );
            
            VOLUME = new Crestron.Logos.SplusObjects.AnalogInput( VOLUME__AnalogSerialInput__, this );
            m_AnalogInputList.Add( VOLUME__AnalogSerialInput__, VOLUME );
            
            VOLUMENORMALIZED = new Crestron.Logos.SplusObjects.AnalogInput( VOLUMENORMALIZED__AnalogSerialInput__, this );
            m_AnalogInputList.Add( VOLUMENORMALIZED__AnalogSerialInput__, VOLUMENORMALIZED );
            
            // Analog outputs 0 to 6 go into m_AnalogOutputList.
            LENGTHSECONDS_FB = new Crestron.Logos.SplusObjects.AnalogOutput( LENGTHSECONDS_FB__AnalogSerialOutput__, this );
            m_AnalogOutputList.Add( LENGTHSECONDS_FB__AnalogSerialOutput__, LENGTHSECONDS_FB );
            
            POSITIONSECONDS_FB = new Crestron.Logos.SplusObjects.AnalogOutput( POSITIONSECONDS_FB__AnalogSerialOutput__, this );
            m_AnalogOutputList.Add( POSITIONSECONDS_FB__AnalogSerialOutput__, POSITIONSECONDS_FB );
            
            POSITIONNORMALIZED_FB = new Crestron.Logos.SplusObjects.AnalogOutput( POSITIONNORMALIZED_FB__AnalogSerialOutput__, this );
            m_AnalogOutputList.Add( POSITIONNORMALIZED_FB__AnalogSerialOutput__, POSITIONNORMALIZED_FB );
            
            VOLUMEMIN_FB = new Crestron.Logos.SplusObjects.AnalogOutput( VOLUMEMIN_FB__AnalogSerialOutput__, this );
            m_AnalogOutputList.Add( VOLUMEMIN_FB__AnalogSerialOutput__, VOLUMEMIN_FB );
            
            VOLUMEMAX_FB = new Crestron.Logos.SplusObjects.AnalogOutput( VOLUMEMAX_FB__AnalogSerialOutput__, this );
            m_AnalogOutputList.Add( VOLUMEMAX_FB__AnalogSerialOutput__, VOLUMEMAX_FB );
            
            VOLUME_FB = new Crestron.Logos.SplusObjects.AnalogOutput( VOLUME_FB__AnalogSerialOutput__, this );
            m_AnalogOutputList.Add( VOLUME_FB__AnalogSerialOutput__, VOLUME_FB );
            
            VOLUMENORMALIZED_FB = new Crestron.Logos.SplusObjects.AnalogOutput( VOLUMENORMALIZED_FB__AnalogSerialOutput__, this );
            m_AnalogOutputList.Add( VOLUMENORMALIZED_FB__AnalogSerialOutput__, VOLUMENORMALIZED_FB );
            
            // The 65534 argument is the capacity of CRPC. Index 4 continues the analog input
            // sequence.
            CRPC = new Crestron.Logos.SplusObjects.StringInput( CRPC__AnalogSerialInput__, 65534, this );
            m_StringInputList.Add( CRPC__AnalogSerialInput__, CRPC );
            
            // String outputs 7 to 19 go into m_StringOutputList.
            NAME_FB = new Crestron.Logos.SplusObjects.StringOutput( NAME_FB__AnalogSerialOutput__, this );
            m_StringOutputList.Add( NAME_FB__AnalogSerialOutput__, NAME_FB );
            
            ONELINE_FB = new Crestron.Logos.SplusObjects.StringOutput( ONELINE_FB__AnalogSerialOutput__, this );
            m_StringOutputList.Add( ONELINE_FB__AnalogSerialOutput__, ONELINE_FB );
            
            TWOLINE_LINE1_FB = new Crestron.Logos.SplusObjects.StringOutput( TWOLINE_LINE1_FB__AnalogSerialOutput__, this );
            m_StringOutputList.Add( TWOLINE_LINE1_FB__AnalogSerialOutput__, TWOLINE_LINE1_FB );
            
            TWOLINE_LINE2_FB = new Crestron.Logos.SplusObjects.StringOutput( TWOLINE_LINE2_FB__AnalogSerialOutput__, this );
            m_StringOutputList.Add( TWOLINE_LINE2_FB__AnalogSerialOutput__, TWOLINE_LINE2_FB );
            
            THREELINE_LINE1_FB = new Crestron.Logos.SplusObjects.StringOutput( THREELINE_LINE1_FB__AnalogSerialOutput__, this );
            m_StringOutputList.Add( THREELINE_LINE1_FB__AnalogSerialOutput__, THREELINE_LINE1_FB );
            
            THREELINE_LINE2_FB = new Crestron.Logos.SplusObjects.StringOutput( THREELINE_LINE2_FB__AnalogSerialOutput__, this );
            m_StringOutputList.Add( THREELINE_LINE2_FB__AnalogSerialOutput__, THREELINE_LINE2_FB );
            
            THREELINE_LINE3_FB = new Crestron.Logos.SplusObjects.StringOutput( THREELINE_LINE3_FB__AnalogSerialOutput__, this );
            m_StringOutputList.Add( THREELINE_LINE3_FB__AnalogSerialOutput__, THREELINE_LINE3_FB );
            
            LENGTHSERIAL_FB = new Crestron.Logos.SplusObjects.StringOutput( LENGTHSERIAL_FB__AnalogSerialOutput__, this );
            m_StringOutputList.Add( LENGTHSERIAL_FB__AnalogSerialOutput__, LENGTHSERIAL_FB );
            
            POSITIONSERIAL_FB = new Crestron.Logos.SplusObjects.StringOutput( POSITIONSERIAL_FB__AnalogSerialOutput__, this );
            m_StringOutputList.Add( POSITIONSERIAL_FB__AnalogSerialOutput__, POSITIONSERIAL_FB );
            
            NOWPLAYINGIMAGEURL_FB = new Crestron.Logos.SplusObjects.StringOutput( NOWPLAYINGIMAGEURL_FB__AnalogSerialOutput__, this );
            m_StringOutputList.Add( NOWPLAYINGIMAGEURL_FB__AnalogSerialOutput__, NOWPLAYINGIMAGEURL_FB );
            
            PLAYBACKERROR_FB = new Crestron.Logos.SplusObjects.StringOutput( PLAYBACKERROR_FB__AnalogSerialOutput__, this );
            m_StringOutputList.Add( PLAYBACKERROR_FB__AnalogSerialOutput__, PLAYBACKERROR_FB );
            
            VOLUMETYPE_FB = new Crestron.Logos.SplusObjects.StringOutput( VOLUMETYPE_FB__AnalogSerialOutput__, this );
            m_StringOutputList.Add( VOLUMETYPE_FB__AnalogSerialOutput__, VOLUMETYPE_FB );
            
            CRPC_FB = new Crestron.Logos.SplusObjects.StringOutput( CRPC_FB__AnalogSerialOutput__, this );
            m_StringOutputList.Add( CRPC_FB__AnalogSerialOutput__, CRPC_FB );
            
            
            // Each digital input gets exactly one change handler, wrapped in
            // InputChangeHandlerWrapper with the same false argument for all of them.
            READY.OnDigitalChange.Add( new InputChangeHandlerWrapper( READY_OnChange_0, false ) );
            STANDBY.OnDigitalChange.Add( new InputChangeHandlerWrapper( STANDBY_OnChange_1, false ) );
            CONVENIENCESWITCH.OnDigitalChange.Add( new InputChangeHandlerWrapper( CONVENIENCESWITCH_OnChange_2, false ) );
            PLAY.OnDigitalChange.Add( new InputChangeHandlerWrapper( PLAY_OnChange_3, false ) );
            PAUSE.OnDigitalChange.Add( new InputChangeHandlerWrapper( PAUSE_OnChange_4, false ) );
            PLAYPAUSE.OnDigitalChange.Add( new InputChangeHandlerWrapper( PLAYPAUSE_OnChange_5, false ) );
            NEXT.OnDigitalChange.Add( new InputChangeHandlerWrapper( NEXT_OnChange_6, false ) );
            PREVIOUS.OnDigitalChange.Add( new InputChangeHandlerWrapper( PREVIOUS_OnChange_7, false ) );
            STOP.OnDigitalChange.Add( new InputChangeHandlerWrapper( STOP_OnChange_8, false ) );
            SETSHUFFLEON.OnDigitalChange.Add( new InputChangeHandlerWrapper( SETSHUFFLEON_OnChange_9, false ) );
            SETSHUFFLEOFF.OnDigitalChange.Add( new InputChangeHandlerWrapper( SETSHUFFLEOFF_OnChange_10, false ) );
            SETLOOP.OnDigitalChange.Add( new InputChangeHandlerWrapper( SETLOOP_OnChange_11, false ) );
            SETLOOPONE.OnDigitalChange.Add( new InputChangeHandlerWrapper( SETLOOPONE_OnChange_12, false ) );
            SETLOOPOFF.OnDigitalChange.Add( new InputChangeHandlerWrapper( SETLOOPOFF_OnChange_13, false ) );
            TOGGLESHUFFLE.OnDigitalChange.Add( new InputChangeHandlerWrapper( TOGGLESHUFFLE_OnChange_14, false ) );
            TOGGLELOOP.OnDigitalChange.Add( new InputChangeHandlerWrapper( TOGGLELOOP_OnChange_15, false ) );
            SETAUTORADIOON.OnDigitalChange.Add( new InputChangeHandlerWrapper( SETAUTORADIOON_OnChange_16, false ) );
            SETAUTORADIOOFF.OnDigitalChange.Add( new InputChangeHandlerWrapper( SETAUTORADIOOFF_OnChange_17, false ) );
            TOGGLEAUTORADIO.OnDigitalChange.Add( new InputChangeHandlerWrapper( TOGGLEAUTORADIO_OnChange_18, false ) );
            VOLUMEUP.OnDigitalChange.Add( new InputChangeHandlerWrapper( VOLUMEUP_OnChange_19, false ) );
            VOLUMEDOWN.OnDigitalChange.Add( new InputChangeHandlerWrapper( VOLUMEDOWN_OnChange_20, false ) );
            MUTE.OnDigitalChange.Add( new InputChangeHandlerWrapper( MUTE_OnChange_21, false ) );
            UNMUTE.OnDigitalChange.Add( new InputChangeHandlerWrapper( UNMUTE_OnChange_22, false ) );
            TOGGLEMUTE.OnDigitalChange.Add( new InputChangeHandlerWrapper( TOGGLEMUTE_OnChange_23, false ) );
            // Analog inputs register on OnAnalogChange instead of OnDigitalChange, but their
            // handlers have the same shape.
            SEEK.OnAnalogChange.Add( new InputChangeHandlerWrapper( SEEK_OnChange_24, false ) );
            SEEKNORMALIZED.OnAnalogChange.Add( new InputChangeHandlerWrapper( SEEKNORMALIZED_OnChange_25, false ) );
            VOLUME.OnAnalogChange.Add( new InputChangeHandlerWrapper( VOLUME_OnChange_26, false ) );
            VOLUMENORMALIZED.OnAnalogChange.Add( new InputChangeHandlerWrapper( VOLUMENORMALIZED_OnChange_27, false ) );
            // The single string input registers on OnSerialChange.
            CRPC.OnSerialChange.Add( new InputChangeHandlerWrapper( CRPC_OnChange_28, false ) );
            // Called after every signal and handler is in place, just before the holder is exposed
            // as NVRAM.
            _SplusNVRAM.PopulateCustomAttributeList( true );
            
            // NVRAM is assigned only here, so until LogosSplusInitialize runs it stays at whatever
            // the base class set it to.
            NVRAM = _SplusNVRAM;
            
        }
        
        /// <summary>
        /// Creates the library object. FunctionMain and every input handler use DEV_MOD_S, so both
        /// depend on this having run.
        /// </summary>
        public override void LogosSimplSharpInitialize()
        {
            // A fresh ZALSABEX_DEVICE_MODULE is created for each module instance, so no library
            // object is shared between instances.
            DEV_MOD_S = new ZALSABEX_DEVICE_MODULE();
            
        }
        
        /// <summary>
        /// Hands the instance name, reference ID and string encoding to SplusObject. No signals
        /// exist until LogosSplusInitialize runs.
        /// </summary>
        public UserModuleClass_DEVICEMODULE ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
        
        
        
        
        /// <summary>
        /// Returns 1 for a null reference and 0 otherwise, giving an int flag in place of a bool.
        /// </summary>
        public int IsNull ( object obj )
            { return (obj == null) ? 1 : 0; }
                
        
        /// <summary>
        /// Static, so a single lock object is shared by every instance of this module in the
        /// program.
        /// </summary>
        private static CCriticalSection g_criticalSection = new CCriticalSection();
        
        /// <summary>
        /// Wraps CEvent so that each bool result comes back as 1 or 0.
        /// </summary>
        public class __CEvent__ : CEvent
        {
            public __CEvent__() {}
            public void Close() { base.Close(); }
            /// <summary>
            /// Returns 1 if the base Reset reported true and 0 otherwise.
            /// </summary>
            public int Reset() { return base.Reset() ? 1 : 0; }
            public int Set() { return base.Set() ? 1 : 0; }
            /// <summary>
            /// Waits up to timeOutInMs milliseconds. Returns 1 if the base Wait reported true and 0
            /// otherwise.
            /// </summary>
            public int Wait( int timeOutInMs ) { return base.Wait( timeOutInMs ) ? 1 : 0; }
        }
        /// <summary>
        /// Wraps CMutex and turns the result of WaitForMutex into 1 or 0.
        /// </summary>
        public class __CMutex__ : CMutex
        {
            public __CMutex__() {}
            public void Close() { base.Close(); }
            public void ReleaseMutex() { base.ReleaseMutex(); }
            /// <summary>
            /// Returns 1 if the base WaitForMutex reported true and 0 otherwise.
            /// </summary>
            public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
        }
    }
}
