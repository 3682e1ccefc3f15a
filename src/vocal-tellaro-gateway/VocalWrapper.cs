/*
 * Bridges a native voice/SIP library to managed code through one static ICallback. Incoming native
 * callbacks arrive at the private static *Callback methods. Each one converts native structs,
 * pointers and ushorts into managed types and forwards the call to Callback. Outgoing calls wrap
 * the native functions and stage any buffers in unmanaged memory, freeing them after the native
 * call returns. SetCallback stores the handler, fills or nulls the delegate fields and hands them
 * to the native side. SystemShutdown nulls them again, so the native side never keeps routes into
 * a handler after shutdown.
 */
using System;
using System.Runtime.InteropServices;

namespace vocal_tellaro_gateway;

public partial class VocalWrapper
{
    #region Delegates

    /// <summary>
    /// Cdecl matches the native caller's convention; each delegate's parameter list must match the
    /// native callback signature exactly, or arguments are read from the wrong stack slots.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void vocal_config_override_cb_t();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void vocal_format_print_routine_cb_t(string str,
                                                         int str_len);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void vocal_message_receive_cb_t(ushort channel,
                                                    ref message_info_t minfo,
                                                    ref sip_response_t out_response);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void vocal_message_response_cb_t(ushort channel,
                                                     string call_id,
                                                     uint cseq,
                                                     ref sip_response_t response);

    /// <summary>
    /// r points to a native buffer of rsz bytes that the managed side may fill; see
    /// RandomBitsCallback.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void vocal_random_bits_cb_t(IntPtr r,
                                                uint rsz);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void vocal_report_status_cb_t(ushort channel,
                                                   ushort status,
                                                   ushort val);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void vocal_sip_new_call_cb_t(ushort channel,
                                                 string dial_string);

    /// <summary>
    /// call_id is a writable native buffer of max_call_id_size bytes, not a marshalled string, so
    /// the handler's replacement can be written back in place.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void vocal_sip_new_call_id_cb_t(ushort channel,
                                                    IntPtr call_id,
                                                    uint max_call_id_size,
                                                    ushort request_method);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void vocal_sip_new_message_cb_t(ushort channel,
                                                    string message,
                                                    ushort direction);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void vocal_sip_tcp_disconnect_cb_t(ushort channel,
                                                       ushort request_method,
                                                       string call_id,
                                                       ushort provider_index,
                                                       ushort local_disconnect);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void vocal_timer_tick_cb_t(int tick_cnt);

    #endregion

    #region Structs

    /// <summary>
    /// Field order and sizes must mirror the native struct, since default sequential layout copies
    /// it field by field. Each ByValTStr is an inline fixed char array whose SizeConst counts the
    /// terminator, so message_body holds at most 2499 characters.
    /// </summary>
    public struct message_info_t
    {
        [MarshalAs(UnmanagedType.ByValTStr,
                   SizeConst = 2500)]
        public string message_body;
        [MarshalAs(UnmanagedType.ByValTStr,
                   SizeConst = 64)]
        public string contact_name;
        [MarshalAs(UnmanagedType.ByValTStr,
                   SizeConst = 64)]
        public string user_name;
        [MarshalAs(UnmanagedType.ByValTStr,
                   SizeConst = 64)]
        public string display_name;
        [MarshalAs(UnmanagedType.ByValTStr,
                   SizeConst = 64)]
        public string endpoint_name;
        [MarshalAs(UnmanagedType.ByValTStr,
                   SizeConst = 96)]
        public string remote_address;
        public ushort message_body_type;
    }

    /// <summary>
    /// Passed by ref in both directions: read in MessageResponseCallback and written back in
    /// MessageReceiveCallback. reason_phrase is an inline 96-char field.
    /// </summary>
    public struct sip_response_t
    {
        public ushort status;
        [MarshalAs(UnmanagedType.ByValTStr,
                   SizeConst = 96)]
        public string reason_phrase;
    }

    /// <summary>
    /// Seven 2-byte fields, so Marshal.SizeOf gives 14 bytes per element when StartToneDetector
    /// packs an array of these.
    /// </summary>
    public struct tone_detector_coef_t
    {
        public short demod_frequency;
        public short phase_limit;
        public short threshold;
        public short off_to_on;
        public short on_keep;
        public short on_to_off;
        public ushort mask;
    }

    #endregion

    /// <summary>
    /// The managed handler that every native callback is routed to. Channels and statuses arrive
    /// widened from ushort to int, and native structs arrive as the managed classes below.
    /// </summary>
    public interface ICallback
    {
        void FormattedPrintRoutine(string str);

        void TimerTick(int tick_cnt);

        void ReportStatus(int channel,
                          int status,
                          int svalue);

        /// <summary>
        /// The returned SipResponse is copied into the native response struct, so a null return
        /// fails when its fields are read.
        /// </summary>
        SipResponse MessageReceive(int channel,
                                   MessageInfo info);

        void MessageResponse(int channel,
                             string call_id,
                             uint cseq,
                             SipResponse response);

        void NewSipMessage(int channel,
                           string message,
                           int direction);

        /// <summary>
        /// The returned string replaces the native call id; it is truncated to fit the native
        /// buffer and written as ASCII.
        /// </summary>
        string NewSipCallId(int channel,
                            string call_id,
                            int request_method);

        void NewSipCall(int channel,
                        string dial_string);

        void TcpDisconnect(int channel,
                           int request_method,
                           string call_id,
                           int provider_index,
                           bool local_disconnect);

        void ConfigOverride();

        /// <summary>
        /// Fills the array, whose length is the number of bytes requested. A nonzero return means
        /// the bytes are copied to native memory; zero leaves the native buffer untouched.
        /// </summary>
        int RandomBits(byte[] bytes);
    }

    public class SipResponse
    {
        public string ReasonPhrase;
        public ushort Status;
    }

    public class MessageInfo
    {
        public string MessageBody;
        public string ContactName;
        public string UserName;
        public string DisplayName;
        public string EndpointName;
        public string RemoteAddress;
        public ushort MessageBodyType;
    }

    public class ToneDetectorCoef
    {
        public short DemodFrequency;
        public short PhaseLimit;
        public short Threshold;
        public short OffToOn;
        public short OnKeep;
        public short OnToOff;
        public ushort Mask;
    }

    /// <summary>
    /// Callback is static and shared by all instances, so constructing a wrapper resets the handler
    /// that any other instance set.
    /// </summary>
    public VocalWrapper()
    {
        Callback = null;
        ClearCallbackPointers();
    }

    /// <summary>
    /// Each delegate field holds a reference to the delegate handed to native code. That keeps it
    /// from being garbage-collected while native code may still call through it.
    /// </summary>
    private void SetCallbackPointers()
    {
        FormatPrintRoutinePtr = FormattedPrintRoutineCallback;
        TimerTickPtr = TimerTickCallback;
        ReportStatusPtr = ReportStatusCallback;
        MessageReceivePtr = MessageReceiveCallback;
        MessageResponsePtr = MessageResponseCallback;
        SipNewMessagePtr = SipNewMessageCallback;
        SipNewCallIdPtr = SipNewCallIdCallback;
        SipNewCallPtr = SipNewCallCallback;
        SipTcpDisconnectPtr = SipTcpDisconnectCallback;
        ConfigOverridePtr = ConfigOverrideCallback;
        RandomBitsPtr = RandomBitsCallback;
    }

    private void ClearCallbackPointers()
    {
        FormatPrintRoutinePtr = null;
        TimerTickPtr = null;
        ReportStatusPtr = null;
        MessageReceivePtr = null;
        MessageResponsePtr = null;
        SipNewMessagePtr = null;
        SipNewCallIdPtr = null;
        SipNewCallPtr = null;
        SipTcpDisconnectPtr = null;
        ConfigOverridePtr = null;
        RandomBitsPtr = null;
    }

    /// <summary>
    /// Pushes the current field values, either live delegates or nulls, to the native library; this
    /// must follow any change to the fields to take effect.
    /// </summary>
    private void SetNativeCallbacks()
    {
        vocal_set_formatted_print_routine_callback(FormatPrintRoutinePtr);
        vocal_set_timer_tick_callback(TimerTickPtr);
        vocal_set_report_status_callback(ReportStatusPtr);
        vocal_set_message_receive_callback(MessageReceivePtr);
        vocal_set_message_response_callback(MessageResponsePtr);
        vocal_set_sip_new_message_callback(SipNewMessagePtr);
        vocal_set_sip_new_call_id_callback(SipNewCallIdPtr);
        vocal_set_sip_new_call_callback(SipNewCallPtr);
        vocal_set_sip_tcp_disconnect_callback(SipTcpDisconnectPtr);
        vocal_set_config_override_callback(ConfigOverridePtr);
        vocal_set_random_bits_callback(RandomBitsPtr);
    }

    /// <summary>
    /// Passing null clears every native callback rather than leaving native code able to call into
    /// a null handler.
    /// </summary>
    public void SetCallback(ICallback cb)
    {
        Callback = cb;
        if (Callback == null)
        {
            ClearCallbackPointers();
        }
        else
        {
            SetCallbackPointers();
        }

        SetNativeCallbacks();
    }

    public int GetChannelCount()
    {
        return vocal_get_channel_count();
    }

    /// <summary>
    /// Passes the argument count explicitly alongside the array, in argc/argv style.
    /// </summary>
    public int SystemStartup(string[] args)
    {
        return vocal_system_startup(args.Length,
                                    args);
    }

    /// <summary>
    /// Runs after the native shutdown, unregistering every native callback. Callback itself stays
    /// set, so a later SetCallback is needed to restore routing.
    /// </summary>
    public void SystemShutdown()
    {
        vocal_system_shutdown();
        ClearCallbackPointers();
        SetNativeCallbacks();
    }

    public void SetCfgParameter(string name, string val)
    {
        vocal_set_cfg_parameter(name, val);
    }

    /// <summary>
    /// Uses a fixed 256-byte buffer that the native call fills. The result is read as ANSI up to
    /// the first NUL, and the buffer is freed before returning.
    /// </summary>
    public string GetCfgParameter(string name)
    {
        var result_ptr = Marshal.AllocHGlobal(256);
        vocal_get_cfg_parameter(name, result_ptr, 256);
        var result = Marshal.PtrToStringAnsi(result_ptr);
        Marshal.FreeHGlobal(result_ptr);
        return result;
    }

    public int SaveConfigFile()
    {
        return vocal_save_config_file();
    }

    public int ReloadConfigFile()
    {
        return vocal_reload_config_file();
    }


    /// <summary>
    /// Members are passed by ordinal as the native symbol index: major_version is 0 and
    /// parm__print_event_mask is 2. Order must match the native table, and inserting a member
    /// shifts every later value.
    /// </summary>
    public enum Symlist
    {
        major_version,
        minor_version,
        parm__print_event_mask,
        parm__api_dial_string,
        parm__api_cid_number,
        parm__api_cid_name,
        parm__api_cid_domain,
        parm__api_remote_address,
        parm__api_remote_disconnect,
        parm__api_remote_outgoing_number,
        parm__api_remote_name,
        parm__api_local_incoming_number,
        parm__api_local_outgoing_number,
        parm__api_reject_status,
        parm__api_reject_reason_phrase,
        parm__api_hangup_status,
        parm__api_hangup_reason_phrase,
        parm__api_sip_call_id,
        parm__api_sip_required,
        parm__api_sip_supported,
        parm__api_sip_via_index,
        parm__api_sip_current_via_header,
        parm__voip_dtmf_generate_digit,
        parm__voip_dtmf_generate_duration,
        parm__voip_dtmf_transmit_method,
        parm__voip_dtmf_generate_playback_enable,
        parm__voip_dtmf_receive_digit,
        parm__voip_dtmf_receive_method,
        stat__ipbx_sub_state,
        stat__ipbx_device_state,
        parm__ipbx_device_type,
        stat__ipbx_device_type,
        parm__codec_port_rx_mode,
        parm__codec_port_tx_mode,
        parm__analog_port_rx_mode,
        parm__analog_port_tx_mode,
        parm__tone_additive,
        stat__tx_level_dbm,
        stat__rx_level_dbm,
        stat__radio_receive_active,
        stat__radio_ptt_active,
        stat__sys_process_priority,
        parm__rtp_encode_gain,
        parm__rtp_decode_gain,
        parm__rtp_static_local_port,
        parm__sdp_channel_session_name,
        parm__analog_loopback,
        parm__ipbx_voice_tx_gain,
        parm__ipbx_voice_rx_gain,
        parm__audio_tx_alc_enable,
        parm__audio_rx_alc_enable,
        parm__audio_tx_equalizer_coef,
        parm__audio_tx_equalizer_enable,
        parm__audio_rx_equalizer_coef,
        parm__audio_rx_equalizer_enable,
        stat__generic_vad_active,
        parm__generic_vad_threshold,
        parm__generic_vad_hangover_duration,
        parm__generic_vad_bpf_center,
        parm__generic_vad_bpf_qval,
        parm__voip_channel_speech_vox_enable,
        stat__discrete_codec_gpio,
        stat__ipbx_eam_detect,
        parm__hw_tx_gain_correction,
        parm__hw_rx_gain_correction,
        stat__ipbx_fxo_incoming_time,
        stat__ipbx_fxo_incoming_user_name,
        stat__ipbx_fxo_incoming_display_name,
        stat__dtmf_detect,
        parm__tx_delay,
        parm__rx_delay
    }

    /// <summary>
    /// The length passed is val.Length + 1 to include the NUL that StringToHGlobalAnsi appends; for
    /// ASCII text, chars and bytes are equal.
    /// </summary>
    public void SetStringParameter(Symlist index,
                                   int channel,
                                   string val)
    {
        var val_ptr = Marshal.StringToHGlobalAnsi(val);
        vocal_set_parameter((int)index,
                            val_ptr,
                            val.Length + 1,
                            (ushort)channel,
                            _TYPE.UUIC_TYPE_STRING);
        Marshal.FreeHGlobal(val_ptr);
    }

    public void SetIntParameter(Symlist index,
                                int channel,
                                int val)
    {
        // Only the first two bytes of the int are copied, in machine byte order. On a
        // little-endian host 300 (0x012C) is sent as 2C 01, and 70000 (0x11170) becomes 4464
        // (0x1170). -1 becomes 0xFFFF.
        var valarr = BitConverter.GetBytes(val);
        var val_ptr = Marshal.AllocHGlobal(2);
        Marshal.Copy(valarr,
                     0,
                     val_ptr,
                     2);
        vocal_set_parameter((int)index,
                            val_ptr,
                            1,
                            (ushort)channel,
                            _TYPE.UUIC_TYPE_UUINT);
        Marshal.FreeHGlobal(val_ptr);
    }

    public string GetStringParameter(Symlist index,
                                     int channel)
    {
        // Same fixed 256-byte, ANSI, NUL-terminated read as GetCfgParameter, but for a per-channel
        // symbol.
        var val_ptr = Marshal.AllocHGlobal(256);
        vocal_get_parameter((int)index,
                            val_ptr,
                            256,
                            (ushort)channel,
                            _TYPE.UUIC_TYPE_STRING);
        var result = Marshal.PtrToStringAnsi(val_ptr);
        Marshal.FreeHGlobal(val_ptr);
        return result;
    }

    public ushort GetIntParameter(Symlist index,
                                  int channel)
    {
        // Two bytes are read back in machine order, which matches how SetIntParameter wrote them,
        // so values round-trip as 16-bit unsigned.
        var result_ptr = Marshal.AllocHGlobal(2);
        var result = new byte[2];
        vocal_get_parameter((int)index,
                            result_ptr,
                            1,
                            (ushort)channel,
                            _TYPE.UUIC_TYPE_UUINT);
        Marshal.Copy(result_ptr,
                     result,
                     0,
                     2);
        Marshal.FreeHGlobal(result_ptr);
        return BitConverter.ToUInt16(result,
                                     0);
    }

    /// <summary>
    /// The ushort casts truncate silently: channel 65536 becomes 0.
    /// </summary>
    public int SetEvent(int vevent,
                        int channel)
    {
        return vocal_set_event((ushort)vevent,
                               (ushort)channel);
    }

    public int SetEventOnTimeout(int vevent,
                                 int channel,
                                 int timeout)
    {
        // timeout is also cut to 16 bits, so values above 65535 wrap.
        return vocal_set_event_on_timeout((ushort)vevent,
                                          (ushort)channel,
                                          (ushort)timeout);
    }

    public int CancelTimedEvent(int vevent,
                                int channel)
    {
        return vocal_cancel_timed_event((ushort)vevent,
                                        (ushort)channel);
    }

    public int ReportStatus(int vstatus,
                            int svalue,
                            int channel)
    {
        return vocal_report_status((ushort)vstatus,
                                   (ushort)svalue,
                                   (ushort)channel);
    }

    public int SetAudioDeviceControl(int control)
    {
        return vocal_snd_set_audio_device_control((ushort)control);
    }

    public int GetAudioState()
    {
        return vocal_snd_get_audio_state();
    }

    /// <summary>
    /// Besides the return code, this leaves the call id and CSeq that the native send produced in
    /// MessageCallId and MessageCseq. Each call overwrites them.
    /// </summary>
    public int SendMessage(string uri,
                           string message,
                           bool in_dialog,
                           int channel,
                           int messagetype)
    {
        // 96 bytes for the call id and 4 for the 32-bit CSeq; the native call writes both.
        var call_id_ptr = Marshal.AllocHGlobal(96);
        var cseq_ptr = Marshal.AllocHGlobal(4);
        var cseq = new byte[4];
        var result = vocal_voipapi_message_send(uri,
                                                message,
                                                (ushort)(in_dialog ? 1 : 0),
                                                (ushort)channel,
                                                call_id_ptr,
                                                cseq_ptr,
                                                messagetype);

        // Both outputs are read whatever the native result was, so after a failed send they hold
        // whatever the buffers contained.
        MessageCallId = Marshal.PtrToStringAnsi(call_id_ptr);
        Marshal.Copy(cseq_ptr,
                     cseq,
                     0,
                     4);
        MessageCseq = BitConverter.ToUInt32(cseq,
                                            0);
        Marshal.FreeHGlobal(call_id_ptr);
        Marshal.FreeHGlobal(cseq_ptr);

        return result;
    }

    public int IpAddressChanged(string new_ip_address,
                                uint scope_id,
                                bool force_update)
    {
        // force_update is sent as 1 or 0 because the native side takes a ushort flag.
        return vocal_voipapi_ip_address_changed(new_ip_address,
                                                scope_id,
                                                (ushort)(force_update ? 1 : 0));
    }

    public int StartRadioControl(int channel,
                                 int mode)
    {
        return vocal_voipapi_start_radio_control((ushort)channel,
                                                 (ushort)mode);
    }

    public int StopRadioControl(int channel)
    {
        return vocal_voipapi_stop_radio_control((ushort)channel);
    }

    /// <summary>
    /// Reads buflen bytes into unmanaged memory and then copies them into buf. buf must be at least
    /// buflen long, or Marshal.Copy throws.
    /// </summary>
    public int I2CRead8(int bus,
                        int addr,
                        int reg,
                        byte[] buf,
                        int buflen)
    {
        var buf_ptr = Marshal.AllocHGlobal(buflen);
        var result = vocal_voipapi_i2c_read8(bus,
                                             addr,
                                             reg,
                                             buf_ptr,
                                             buflen);
        Marshal.Copy(buf_ptr,
                     buf,
                     0,
                     buflen);
        Marshal.FreeHGlobal(buf_ptr);
        return result;
    }

    /// <summary>
    /// The reverse of I2CRead8: buf's first buflen bytes are staged in unmanaged memory before the
    /// native write.
    /// </summary>
    public int I2CWrite8(int bus,
                         int addr,
                         int reg,
                         byte[] buf,
                         int buflen)
    {
        var buf_ptr = Marshal.AllocHGlobal(buflen);
        Marshal.Copy(buf,
                     0,
                     buf_ptr,
                     buflen);
        var result = vocal_voipapi_i2c_write8(bus,
                                              addr,
                                              reg,
                                              buf_ptr,
                                              buflen);
        Marshal.FreeHGlobal(buf_ptr);
        return result;
    }

    public int ClearAllAudioRoutes()
    {
        return vocal_voipapi_clear_all_hw_audio_routes();
    }

    public int AddAudioRoute(int input,
                             int output)
    {
        return vocal_voipapi_add_hw_audio_route(input,
                                                output);
    }

    public int SetGain(int id, int val)
    {
        return vocal_voipapi_set_hw_gain(id, val);
    }

    public int SetControl(int id, int val)
    {
        return vocal_voipapi_set_hw_control(id,
                                            val);
    }

    /// <summary>
    /// The native call writes a 32-bit value into a 4-byte slot; val is read from it regardless of
    /// the returned status.
    /// </summary>
    public int GetControl(int id,
                          out int val)
    {
        var val_ptr = Marshal.AllocHGlobal(4);
        var result = vocal_voipapi_get_hw_control(id,
                                                  val_ptr);
        val = Marshal.ReadInt32(val_ptr);
        Marshal.FreeHGlobal(val_ptr);
        return result;
    }

    public int SetLed(int id,
                      int index,
                      int val)
    {
        return vocal_voipapi_set_led(id,
                                     index,
                                     val);
    }

    public int ConferenceClearAll()
    {
        return vocal_voipapi_conference_clear_all();
    }

    public int ConferenceAddPort(int port_a,
                                 int port_b)
    {
        return vocal_voipapi_conference_add_port((ushort)port_a,
                                                 (ushort)port_b);
    }

    public int ConferenceRemovePort(int port_a,
                                    int port_b)
    {
        return vocal_voipapi_conference_remove_port((ushort)port_a,
                                                    (ushort)port_b);
    }

    public int LcdStartup(int orientation,
                          int cursor)
    {
        return vocal_voipapi_lcd_startup(orientation,
                                         cursor);
    }

    /// <summary>
    /// Rows and cols come back through two separate 4-byte out slots, read as Int32 and returned as
    /// a tuple.
    /// </summary>
    public (int rows, int cols) LcdGetSize()
    {
        var row_ptr = Marshal.AllocHGlobal(4);
        var col_ptr = Marshal.AllocHGlobal(4);
        vocal_voipapi_lcd_get_size(row_ptr,
                                   col_ptr);
        var rows = Marshal.ReadInt32(row_ptr);
        var cols = Marshal.ReadInt32(col_ptr);
        Marshal.FreeHGlobal(row_ptr);
        Marshal.FreeHGlobal(col_ptr);
        return (rows, cols);
    }

    public int LcdClear()
    {
        return vocal_voipapi_lcd_clear();
    }

    public int LcdSetCursorPos(int row,
                               int col)
    {
        return vocal_voipapi_lcd_set_cursor_pos(row,
                                                col);
    }

    public int LcdPrint(string message)
    {
        return vocal_voipapi_lcd_print(message);
    }

    public int LcdShutdown()
    {
        return vocal_voipapi_lcd_shutdown();
    }

    public int SetToneParameters(int channel,
                                 string pstr)
    {
        return vocal_voipapi_set_tone_parameters((ushort)channel, pstr);
    }

    public int StartToneDetector(int channel,
                                 int slew_rate,
                                 ToneDetectorCoef[] coef)
    {
        var count = coef.Length;

        // An empty array returns 0 without calling the native detector.
        if (count < 1)
        {
            return 0;
        }

        // The coefficients are packed into one contiguous unmanaged array of native structs; three
        // coefficients take 3 × 14 = 42 bytes.
        var ptr = Marshal.AllocHGlobal(count * Marshal.SizeOf(typeof(tone_detector_coef_t)));
        var tcoef_ptr = ptr;
        tone_detector_coef_t tcoef;

        for (var i = 0; i < count; i++)
        {
            tcoef.demod_frequency = coef[i].DemodFrequency;
            tcoef.phase_limit = coef[i].PhaseLimit;
            tcoef.threshold = coef[i].Threshold;
            tcoef.off_to_on = coef[i].OffToOn;
            tcoef.on_keep = coef[i].OnKeep;
            tcoef.on_to_off = coef[i].OnToOff;
            tcoef.mask = coef[i].Mask;

            // fDeleteOld is false because the memory is freshly allocated and holds no previous
            // structure to release.
            Marshal.StructureToPtr(tcoef,
                                   tcoef_ptr,
                                   false);

            // Advances to the next element slot so the entries lie back to back, as the native
            // side indexes them.
            tcoef_ptr += Marshal.SizeOf(tcoef);
        }

        var result = vocal_voipapi_start_tone_detector((ushort)channel,
                                                       (ushort)count,
                                                       (short)slew_rate,
                                                       ptr);

        // Freed as soon as the native call returns, so the native side must copy the coefficients
        // rather than keep the pointer.
        Marshal.FreeHGlobal(ptr);

        return result;
    }

    public int StopToneDetector(int channel)
    {
        return vocal_voipapi_stop_tone_detector((ushort)channel);
    }

    public int StartNotchFilter(int channel, int stage_count, int frequency, int q, int direction)
    {
        return vocal_voipapi_start_notch_filter((ushort)channel, stage_count, frequency, q, direction);
    }

    public int StopNotchFilter(int channel, int direction)
    {
        return vocal_voipapi_stop_notch_filter((ushort)channel, direction);
    }

    public int StartCallProgressToneDetector(int channel, int detect_mask)
    {
        return vocal_voipapi_start_call_progress_tone_detector((ushort)channel,
                                                               (ushort)detect_mask);
    }

    public int StopCallProgressToneDetector(int channel)
    {
        return vocal_voipapi_stop_call_progress_tone_detector((ushort)channel);
    }

    /// <summary>
    /// str_len is dropped; the handler receives only the marshalled string.
    /// </summary>
    private static void FormattedPrintRoutineCallback(string str,
                                                      int str_len)
    {
        Callback.FormattedPrintRoutine(str);
    }

    private static void TimerTickCallback(int tick_cnt)
    {
        Callback.TimerTick(tick_cnt);
    }

    private static void ReportStatusCallback(ushort channel,
                                             ushort status,
                                             ushort svalue)
    {
        Callback.ReportStatus(channel,
                              status,
                              svalue);
    }

    /// <summary>
    /// Copies the native message into a MessageInfo, asks the handler for a response and writes its
    /// status and reason back through the ref parameter. Longer reason phrases are cut to fit the
    /// 96-char field.
    /// </summary>
    private static void MessageReceiveCallback(ushort channel,
                                               ref message_info_t minfo,
                                               ref sip_response_t out_response)
    {
        var info = new MessageInfo
        {
            MessageBody = minfo.message_body,
            ContactName = minfo.contact_name,
            UserName = minfo.user_name,
            DisplayName = minfo.display_name,
            EndpointName = minfo.endpoint_name,
            RemoteAddress = minfo.remote_address,
            MessageBodyType = minfo.message_body_type
        };

        var response = Callback.MessageReceive(channel, info);

        out_response.reason_phrase = response.ReasonPhrase;
        out_response.status = response.Status;
    }

    /// <summary>
    /// Wraps the native response in a SipResponse; it is one-way, so changes the handler makes are
    /// not written back.
    /// </summary>
    private static void MessageResponseCallback(ushort channel,
                                                string call_id,
                                                uint cseq,
                                                ref sip_response_t response)
    {
        var sipResponse = new SipResponse
        {
            ReasonPhrase = response.reason_phrase,
            Status = response.status
        };

        Callback.MessageResponse(channel,
                                 call_id,
                                 cseq,
                                 sipResponse);
    }

    private static void SipNewMessageCallback(ushort channel,
                                              string message,
                                              ushort direction)
    {
        Callback.NewSipMessage(channel,
                               message,
                               direction);
    }

    private static void SipNewCallIdCallback(ushort channel,
                                             IntPtr call_id,
                                             uint max_call_id_size,
                                             ushort request_method)
    {
        // call_id is read as the current NUL-terminated native id before the handler may replace
        // it.
        var call_id_string = Marshal.PtrToStringAnsi(call_id);

        var new_call_id = Callback.NewSipCallId(channel, call_id_string, request_method);

        // Leaves room for the terminator: with max_call_id_size 8, a 10-char id is cut to 7 chars,
        // and the NUL goes at offset 7.
        if (new_call_id.Length > max_call_id_size - 1)
        {
            new_call_id = new_call_id[..((int)max_call_id_size - 1)];
        }

        // ASCII encoding gives one byte per char, with non-ASCII chars becoming '?', so
        // new_call_id.Length is also the byte count written.
        Marshal.Copy(System.Text.Encoding.ASCII.GetBytes(new_call_id),
                     0,
                     call_id,
                     new_call_id.Length);
        // Writes the terminating NUL right after the copied bytes.
        Marshal.Copy(new byte[1],
                     0,
                     call_id + new_call_id.Length,
                     1);
    }

    private static void SipNewCallCallback(ushort channel,
                                           string dial_string)
    {
        Callback.NewSipCall(channel,
                            dial_string);
    }

    private static void SipTcpDisconnectCallback(ushort channel,
                                                 ushort request_method,
                                                 string call_id,
                                                 ushort provider_index,
                                                 ushort local_disconnect)
    {
        // Any nonzero local_disconnect is reported as true.
        Callback.TcpDisconnect(channel,
                               request_method,
                               call_id,
                               provider_index,
                               local_disconnect != 0);
    }

    private static void ConfigOverrideCallback()
    {
        Callback.ConfigOverride();
    }

    private static void RandomBitsCallback(IntPtr r,
                                           uint rsz)
    {
        // rsz bytes are requested. If the handler returns zero the array is discarded and the
        // native buffer is left unchanged.
        var bytes = new byte[rsz];
        var result = Callback.RandomBits(bytes);

        if (result != 0)
        {
            Marshal.Copy(bytes,
                         0,
                         r,
                         (int)rsz);
        }
    }
}
