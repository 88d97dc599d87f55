/*
 * The timeline's interfaces and the mark type flags, written from the classes that implement
 * them (TLLine, TLLineCollection, TLMark, TLMarkCollection, TLTrack, TLTrackCollection,
 * TimeInterval64) and from their callers.
 */
using System;
using System.Collections;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	/// <summary>
	/// Each MarkTypes value takes its own bit, so a set of types is their bitwise OR and a test is
	/// a mask. The interfaces describe what the timeline shows: a collection of lines, each with
	/// tracks bound to a media database by track index, its marks and its selected slices, and each
	/// mark a typed time interval with text.
	/// </summary>
	[Flags]
	public enum MarkTypes
	{
		No = 0,
		NormalRecording = 1,
		MotionRecording = 2,
		InputAlarmRecording = 4,
		VideoLossRecording = 8,
		Audio = 16,
		Bookmark = 32,
		Protected = 64,
		Selection = 128,
		/// <summary>
		/// This is the highest bit, so the OR of all nine flags is 0x1FF.
		/// </summary>
		NoRecording = 256
	}

	public interface ITimeInterval
	{
		PhotonFlowLib.Time64 Start { get; set; }
		PhotonFlowLib.Time64 End { get; set; }
		ulong StartUTCMsec2000 { get; }
		ulong EndUTCMsec2000 { get; }
	}

	public interface IMark
	{
		MarkTypes Type { get; set; }
		ITimeInterval TimeInterval { get; set; }
		string Text { get; set; }
	}

	public interface IMarkCollection : ICollection
	{
		IMark this[int index] { get; set; }
		void Add(IMark mark);
		void Remove(IMark mark);
		/// <summary>
		/// Takes a MarkTypes, which as a flags value can name several types in one call.
		/// </summary>
		void Remove(MarkTypes types);
		void RemoveAt(int index);
		int IndexOf(IMark mark);
	}

	public interface ITLTrack
	{
		PhotonFlowLib.IMediaDatabase Database { get; set; }
		int TrackIndex { get; set; }
	}

	public interface ITLTrackCollection : ICollection
	{
		ITLTrack this[int index] { get; set; }
		void Add(ITLTrack track);
		void Remove(ITLTrack track);
		void RemoveAt(int index);
		int IndexOf(ITLTrack track);
	}

	public interface ILine
	{
		string Name { get; set; }
		ITLTrackCollection Tracks { get; }
		IMarkCollection Marks { get; }
		/// <summary>
		/// Unlike Tracks and Marks it has a setter, so the whole collection can be replaced.
		/// </summary>
		IMarkCollection SelectedSlices { get; set; }
	}

	public interface ILineCollection : ICollection
	{
		ILine this[int index] { get; set; }
		void Add(ILine line);
		void Remove(ILine line);
		void RemoveAt(int index);
		void Clear();
		int IndexOf(ILine line);
	}
}
