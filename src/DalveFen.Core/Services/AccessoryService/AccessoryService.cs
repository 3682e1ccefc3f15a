/*
 * Holds the accessory port routing in memory: which audio accessory sits on each audio port, which
 * port a PTT source triggers, and whether each port mutes the active speaker while PTT is pressed.
 * Five fixed Port objects exist, one per usable PortType. Setters pick a port by type, log the
 * outcome and return false for a type that cannot take that setting. Readers query the same
 * objects, so a value shows up only after the matching setter has run.
 */
using NLog;
using DalveFen.Core.Services.AccessoryService.Dtos;
using DalveFen.Logger.Core.Services;

namespace DalveFen.Core.Services.AccessoryService;

public class AccessoryService : IAccessoryService
{
    private readonly ILoggingService _loggingService;

    /// <summary>
    /// Audio accessories attach only to the handset, headset and aux ports. The external and
    /// on-screen ports are PTT sources that point at a target port.
    /// </summary>
    private readonly Port _handsetPort = new() { PortType = PortType.Handset };
    private readonly Port _headsetPort = new() { PortType = PortType.Headset };
    private readonly Port _auxPort = new() { PortType = PortType.Aux };
    private readonly Port _externalPttPort = new() { PortType = PortType.External };
    private readonly Port _onScreenPort = new() { PortType = PortType.OnScreen };

    public AccessoryService(ILoggingService loggingService)
    {
        _loggingService = loggingService;
    }

    /// <summary>
    /// The accessory must be non-null, because its Type is read for the log message.
    /// </summary>
    public bool AttachAudioAccessoryToPort(Accessory accessory, PortType type)
    {
        var result = true;
        if (type == PortType.Handset)
            _handsetPort.AudioAccessory = accessory;
        else if (type == PortType.Headset)
            _headsetPort.AudioAccessory = accessory;
        else if (type == PortType.Aux)
            _auxPort.AudioAccessory = accessory;
        else
            result = false;

        if (result)
            AddToLog(LogLevel.Info, $"Port type {type} is attached to  audio accessory type {accessory.Type}");
        else
            AddToLog(LogLevel.Error, $"Failed to attach port type {type} to audio accessory type {accessory.Type}");

        return result;
    }

    /// <summary>
    /// Only External and OnScreen are valid sources. The target is stored as given, even None or
    /// Invalid.
    /// </summary>
    public bool AttachPttAccessoryToPort(PortType source, PortType target)
    {
        var result = true;
        if (source == PortType.External)
            _externalPttPort.TargetPttPort = target;
        else if (source == PortType.OnScreen)
            _onScreenPort.TargetPttPort = target;
        else
            result = false;

        if (result)
            AddToLog(LogLevel.Info, $"Port type {target} is attached to ptt source port type {source}");
        else
            AddToLog(LogLevel.Error, $"Failed to attach port type {target} to ptt source port type {source}");

        return result;
    }

    public bool SetMuteWhenPttPressed(PortType type, bool set)
    {
        var result = true;
        if (type == PortType.Handset)
            _handsetPort.IsMuteActiveSpeaker = set;
        else if (type == PortType.Headset)
            _headsetPort.IsMuteActiveSpeaker = set;
        else if (type == PortType.Aux)
            _auxPort.IsMuteActiveSpeaker = set;
        else if (type == PortType.External)
            _externalPttPort.IsMuteActiveSpeaker = set;
        else if (type == PortType.OnScreen)
            _onScreenPort.IsMuteActiveSpeaker = set;
        else
            result = false;

        if (result)
            AddToLog(LogLevel.Info, $"Port type {type} is set to on ptt mute {set}");
        else
            AddToLog(LogLevel.Error, $"Failed to set port {type} to ptt mute {set}");

        return result;
    }

    /// <summary>
    /// Returns false both for an unmuted port and for Invalid or None, which have no port.
    /// </summary>
    public bool MuteActiveSpeakerWhenPttPressed(PortType type)
    {
        if (type == PortType.Handset)
            return _handsetPort.IsMuteActiveSpeaker;
        if (type == PortType.Headset)
            return _headsetPort.IsMuteActiveSpeaker;
        if (type == PortType.Aux)
            return _auxPort.IsMuteActiveSpeaker;
        if (type == PortType.External)
            return _externalPttPort.IsMuteActiveSpeaker;
        if (type == PortType.OnScreen)
            return _onScreenPort.IsMuteActiveSpeaker;

        return false;
    }

    /// <summary>
    /// Each PTT port's PortType is fixed, so at most one matches and the list has zero or one
    /// entry. Before any attach the target is None, so ActivateTargetPtt(External) gives [None].
    /// After AttachPttAccessoryToPort(External, Headset) the same call gives [Headset].
    /// </summary>
    public List<PortType> ActivateTargetPtt(PortType type)
    {
        var result = new List<PortType>();
        if (_externalPttPort.PortType == type)
            result.Add(_externalPttPort.TargetPttPort);
        
        if (_onScreenPort.PortType == type)
            result.Add(_onScreenPort.TargetPttPort);

        return result.Distinct().ToList();
    }

    private void AddToLog(LogLevel level, string message)
    {
        _loggingService.AddToLog(this, level, message);
    }
}
