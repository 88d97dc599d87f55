/*
 * Stand-in for PhotonFlowLib (the COM video SDK), part two: the device, stream and picture types
 * that the program's TimeLineControl names, with only the members it calls. Nothing here
 * connects to a device or shows video.
 */
using System;

namespace PhotonFlowLib
{
	public enum ConnectResultEnum
	{
		Success,
		SUCCESS,
		ConnectResult_Succeeded,
		ConnectResult_SucceededPartial,
		BusyToBusy,
		ConnectionLost,
		CommunicationAbort,
		AccessGenericDevice,
		INTERNAL,
		INVALID_VERSION
	}

	public enum VcaConfigStateEnum
	{
		HasActiveConfig
	}

	public interface ICameoInformation
	{
		DateTime Time { get; }
	}

	/// <summary>The video window; CameoInformation describes the picture it shows.</summary>
	public interface ICameo
	{
		ICameoInformation CameoInformation { get; }
	}

	public interface IDataStream
	{
	}

	public delegate void _IDataStreamEvents_ConnectionStateChangedEventHandler(IDataStream pDataStream, ConnectResultEnum State);

	public interface _IDataStreamEvents_Event
	{
		event _IDataStreamEvents_ConnectionStateChangedEventHandler ConnectionStateChanged;
	}

	public interface IDeviceProxy
	{
		void Disconnect();
	}

	public interface _IDeviceProxyEvents_Event
	{
	}

	public interface IDeviceConnector
	{
	}

	public delegate void _IDeviceConnectorEvents_ConnectResultEventHandler(ConnectResultEnum ConnectResult, string URL, IDeviceProxy pDeviceProxy);

	public interface _IDeviceConnectorEvents_Event
	{
		event _IDeviceConnectorEvents_ConnectResultEventHandler ConnectResult;
	}

	public interface IMediaSession
	{
	}
}
