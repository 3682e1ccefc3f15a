using System;
using System.Runtime.InteropServices;

namespace vocal_tellaro_gateway;

public partial class VocalWrapper
{
    private const string VocalLibrary = "vocal";

    private static ICallback Callback;

    private static vocal_format_print_routine_cb_t FormatPrintRoutinePtr;
    private static vocal_timer_tick_cb_t TimerTickPtr;
    private static vocal_report_status_cb_t ReportStatusPtr;
    private static vocal_message_receive_cb_t MessageReceivePtr;
    private static vocal_message_response_cb_t MessageResponsePtr;
    private static vocal_sip_new_message_cb_t SipNewMessagePtr;
    private static vocal_sip_new_call_id_cb_t SipNewCallIdPtr;
    private static vocal_sip_new_call_cb_t SipNewCallPtr;
    private static vocal_sip_tcp_disconnect_cb_t SipTcpDisconnectPtr;
    private static vocal_config_override_cb_t ConfigOverridePtr;
    private static vocal_random_bits_cb_t RandomBitsPtr;

    public string MessageCallId { get; private set; }
    public uint MessageCseq { get; private set; }

    public enum _TYPE
    {
        UUIC_TYPE_STRING,
        UUIC_TYPE_UUINT
    }

    #region Native

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_set_formatted_print_routine_callback(vocal_format_print_routine_cb_t cb);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_set_timer_tick_callback(vocal_timer_tick_cb_t cb);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_set_report_status_callback(vocal_report_status_cb_t cb);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_set_message_receive_callback(vocal_message_receive_cb_t cb);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_set_message_response_callback(vocal_message_response_cb_t cb);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_set_sip_new_message_callback(vocal_sip_new_message_cb_t cb);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_set_sip_new_call_id_callback(vocal_sip_new_call_id_cb_t cb);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_set_sip_new_call_callback(vocal_sip_new_call_cb_t cb);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_set_sip_tcp_disconnect_callback(vocal_sip_tcp_disconnect_cb_t cb);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_set_config_override_callback(vocal_config_override_cb_t cb);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_set_random_bits_callback(vocal_random_bits_cb_t cb);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_get_channel_count();

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_system_startup(int argc, string[] argv);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_system_shutdown();

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_set_cfg_parameter(string name, string val);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_get_cfg_parameter(string name, IntPtr result, int size);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_save_config_file();

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_reload_config_file();

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_set_parameter(int symbol, IntPtr val, int count, ushort channel, _TYPE type);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_get_parameter(int symbol, IntPtr val, int count, ushort channel, _TYPE type);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_set_event(ushort vevent, ushort channel);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_set_event_on_timeout(ushort vevent, ushort channel, ushort timeout);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_cancel_timed_event(ushort vevent, ushort channel);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_report_status(ushort vstatus, ushort svalue, ushort channel);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_snd_set_audio_device_control(ushort control);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_snd_get_audio_state();

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_message_send(string uri, string message, ushort in_dialog, ushort channel, IntPtr call_id, IntPtr cseq, int message_type);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_ip_address_changed(string new_ip_address, uint scope_id, ushort force_update);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_start_radio_control(ushort channel, ushort mode);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_stop_radio_control(ushort channel);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_i2c_read8(int bus, int addr, int reg, IntPtr buf, int buflen);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_i2c_write8(int bus, int addr, int reg, IntPtr buf, int buflen);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_clear_all_hw_audio_routes();

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_add_hw_audio_route(int input, int output);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_set_hw_gain(int id, int val);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_set_hw_control(int id, int val);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_get_hw_control(int id, IntPtr val);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_set_led(int id, int index, int val);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_conference_clear_all();

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_conference_add_port(ushort port_a, ushort port_b);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_conference_remove_port(ushort port_a, ushort port_b);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_lcd_startup(int orientation, int cursor);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern void vocal_voipapi_lcd_get_size(IntPtr rows, IntPtr cols);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_lcd_clear();

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_lcd_set_cursor_pos(int row, int col);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_lcd_print(string message);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_lcd_shutdown();

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_set_tone_parameters(ushort channel, string pstr);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_start_tone_detector(ushort channel, ushort count, short slew_rate, IntPtr coef);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_stop_tone_detector(ushort channel);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_start_notch_filter(ushort channel, int stage_count, int frequency, int q, int direction);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_stop_notch_filter(ushort channel, int direction);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_start_call_progress_tone_detector(ushort channel, ushort detect_mask);

    [DllImport(VocalLibrary, CallingConvention = CallingConvention.Cdecl)]
    private static extern int vocal_voipapi_stop_call_progress_tone_detector(ushort channel);

    #endregion
}
