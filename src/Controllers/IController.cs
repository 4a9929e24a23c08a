/*
 * Defines the contract a controller protocol must meet. It exposes fixed header and code bytes,
 * and one builder per command that returns a byte array for a node id and a packet type. It also
 * has readers that classify a received packet, pull out its node id or echo code, and parse an
 * event from it.
 */
using System.Collections.Generic;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Controllers
{
    public interface IController
    {
        byte Head { get; }

        byte[] EchoHead { get; }

        byte EchoData { get; }

        byte EchoACK { get; }

        byte EchoNACK { get; }

        byte FunctionPowerON { get; }

        /// <summary>
        /// The setter is write-only, so callers can hand in this flag but can't read it back
        /// through the interface.
        /// </summary>
        bool HasExtender { set; }

        byte AlarmEvent { get; }

        /// <summary>
        /// Also write-only, so implementations keep their own reference to the buttons view model
        /// that is passed in.
        /// </summary>
        ButtonsViewModel Buttons { set; }

        byte[] GetOldestEvent(byte nodeId, ControllerDataPacketType type);

        byte[] RemoveOldestEvent(byte nodeId, ControllerDataPacketType type);

        byte[] RemoveAllEvents(byte nodeId, ControllerDataPacketType type);

        byte[] SetParametars(byte nodeId, ControllerDataPacketType type);

        byte[] SetRTC(byte nodeId, ControllerDataPacketType type);

        byte[] WriteCard(byte[] user, byte[] card1part, byte[] card2part, byte[] pin, AuthenticationByte authentication, byte nodeId, ControllerDataPacketType type);

        byte[] RemoveCard(byte[] user, byte nodeId, ControllerDataPacketType type);

        byte[] RemoveAllCard(byte nodeId, ControllerDataPacketType type);

        byte[] WriteEventOnDisplay(byte nodeId, ControllerDataPacketType type, ParsedEventViewModel Event);

        ParsedEventViewModel ParseEvent(List<byte> data, ControllerDataPacketType type);

        bool IsEchoHead(List<byte> packet);

        bool IsDataHead(List<byte> packet);

        byte GetNodeID(List<byte> packet);

        byte GetEchoCode(List<byte> packet);
    }
}
