/*
 * Hosts one timeline row per camera below a time scale and beside a vertical scrollbar. It paints
 * the playback line, the selection band and search progress, and turns mouse input into seeks,
 * steps, speed changes and range selections. Row items are rebuilt from the shared line collection
 * whenever lines are added or removed: one item per line, or a single merged item when collapsed,
 * with changes queued while layout is suspended. Playback time reports update the scale and, when
 * a mark filter is set, may seek past gaps using hop borders computed from line marks and hop
 * buffers. Painting, the mouse handlers and the seek helpers all share this state, guarded by
 * locks on tlItems, the mouse fields and the appearance.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Mivotra.PhotonFlow.Timeline.WinForms;
using Microsoft.Win32;

using PhotonFlowLib;


namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	/// <summary>
	/// Summary description for TLArea.
	/// </summary>
	internal class TLArea : System.Windows.Forms.Panel
	{

		#region Members

		/// <summary>
		/// Created in InitializeComponent and disposed together with the panel.
		/// </summary>
		private  System.ComponentModel.Container components;

		/// <summary>
		/// Target of the Play, Step and Seek calls; while it is null, seeking, stepping and wheel
		/// input only change local fields.
		/// </summary>
		private IPlaybackController m_playbackController = null;
		private _IPlaybackControllerEvents_Event m_playbackControllerEvents = null;

		private TLAppearance m_tlAppearance = null;
		/// <summary>
		/// Brushes used by OnPaint; rebuilt under m_updateAppearanceLock, which OnPaint also holds,
		/// so a repaint never runs while they are being refreshed.
		/// </summary>
		private TLAppearanceProvider	m_tlAppearanceProvider = null;
		private object m_updateAppearanceLock = new object();

		//Die Skalierung: Startzeit, Endzeit, Zeitpunkt der gerade abgespielt wird, Nullmarkierung, Breite, ...
		private TLScale				scale						= null;
		//Der vertikale Scrollbar
		private TLVScrollbar		scrollbar				= null;
		//Die Zeilen(jede Zeile entspricht einer Kamera)
		private	TLLineCollection	lines						= null;
		//Zwei oder mehr Zeilen sind miteinander verbunden
		private bool collapsed									= false;
		//tlItems beruht auf lines.
		private TLItemCollection	tlItems			  	= null;

		/// <summary>
		/// Invalidated whenever the row items are rebuilt or changed.
		/// </summary>
		private TLCameraArea cameraArea = null;

		//Die Variablen verhindern Zugriff Konflikte zwischen Benutzer und Ausführung
		private object mouseLock 											= new object();
		/// <summary>
		/// Last pointer position from a move or a right press; HoveredPosition and HoveredLine read
		/// it under mouseLock.
		/// </summary>
		private int mouseY														= 0;
		private int mouseX														= 0;
		/// <summary>
		/// X of the last left press; a new selection only becomes active once the pointer moves
		/// more than 5 pixels away from it.
		/// </summary>
		private int mouseXSelection                     = 0;
		private bool mouseDown                          = false;
		/// <summary>
		/// Bit set built on a right press: Bookmark when a bookmark lies within 3 pixels, Selection
		/// when the press falls inside the selected range.
		/// </summary>
		private MarkTypes hoveredMarks									= MarkTypes.No;
		private	string hoveredMarkText									= "";
		/// <summary>
		/// Start time of the last bookmark hit by a right press; HoveredPosition returns it while
		/// the Bookmark bit is set.
		/// </summary>
		private Time64	hoveredPositionMouseDown				= new Time64Class();
		private bool selectionModeActive								= false;
		/// <summary>
		/// Set by hovering within 5 pixels of a selection edge; a later press or drag then moves
		/// that edge instead of starting a new selection.
		/// </summary>
		private bool selectionStartHovered							= false;
		private bool selectionEndHovered								= false;
		/// <summary>
		/// Start and end are not ordered: dragging leftwards leaves selectionStart later than
		/// selectionEnd, so every consumer orders them before use.
		/// </summary>
		private DateTime selectionStart									= DateTime.Now;
		private DateTime selectionEnd										= DateTime.Now;
		/// <summary>
		/// Set once a non-empty selection has been announced, so that the next click which clears
		/// the selection announces that exactly once.
		/// </summary>
		private bool throwDeselectEvent                 = false;

		//Bleibt auf true, bis die Suche beendet wird
		private bool searchStarted											= false;
		//Bleibt auf false, wenn die Suche nicht von der Suchleiste aus gestartet wird
		private bool searchIntern												= true;
		//In welche Richtung wird das Suchergebnis angezeigt
		private bool searchProgressDirectionIsForward		= true;
		//Eigentlicher Wert der im Suchdialog angezeigt wird
		private int searchProgress											= 0;


		//Last positions to avoid to handle double click as click to the same mark
		private DateTime lastValidTime									= DateTime.Now;
		/// <summary>
		/// Time of the last mark jump; jumps requested within 2 seconds of it continue from
		/// lastValidTime rather than from the scale position.
		/// </summary>
		private DateTime lastSearch											= DateTime.Now;

		//Scratch scrolling if left mouse button is pressed and the mouse pointer is moved
		private bool m_scratchSpeedHandlingOn						= false;
		/// <summary>
		/// Speed in effect when scratching began; restored on mouse up.
		/// </summary>
		private int m_scratchBeforeSpeed								= 0;
		/// <summary>
		/// X of the last scratch seek; the pointer must move more than 2 pixels from it before the
		/// next seek.
		/// </summary>
		private int m_lastMouseDownPosX                     = 0;
		/// <summary>
		/// Time of the previous left press; a press within 100 ms of it does not seek.
		/// </summary>
		private DateTime m_lastMouseDown                    = DateTime.Now;


		//Playback Things
		private bool m_seeking															= false;
		/// <summary>
		/// Last known rate: 0 means paused and the sign gives the direction. Set by Play and by
		/// speed reports.
		/// </summary>
		private int m_playbackSpeed                         = 0;

		private object m_hopFilterLock                      = new object();
		/// <summary>
		/// Mark type mask for hop playback; zero turns hopping off.
		/// </summary>
		private MarkTypes m_hopFilter                       = MarkTypes.No;
		/// <summary>
		/// Copy of HopFilter taken at the start of CheckHopMode and used by the helpers it calls,
		/// so one check works with a single mask.
		/// </summary>
		private MarkTypes m_hopFilterWork                   = MarkTypes.No;
		/// <summary>
		/// Hop borders: the span covered by contiguous matching marks around the position. A min
		/// five years ahead and a max five years back mean no span is known.
		/// </summary>
		private DateTime m_minHopTime                       = DateTime.Now.AddYears(5);
		private DateTime m_maxHopTime                       = DateTime.Now.AddYears(-5);
		/// <summary>
		/// The hop borders as ms2000 values, compared directly with the ms2000 offsets of the
		/// marks.
		/// </summary>
		private ulong m_minHopTimeMs2000                    = 0;
		private ulong m_maxHopTimeMs2000                    = 0;
		/// <summary>
		/// Jump borders: the latest matching mark end before the span and the earliest matching
		/// mark start after it.
		/// </summary>
		private DateTime m_minHopTimeJump                   = DateTime.Now.AddYears(5);
		private DateTime m_maxHopTimeJump                   = DateTime.Now.AddYears(-5);
		private ulong m_minHopTimeJumpMs2000                = 0;
		private ulong m_maxHopTimeJumpMs2000                = 0;
		/// <summary>
		/// Values of the jump borders at the moment they were computed; a jump is taken only when a
		/// border moved away from its initial value.
		/// </summary>
		private DateTime m_minHopTimeJumpInit               = DateTime.Now.AddYears(5);
		private DateTime m_maxHopTimeJumpInit               = DateTime.Now.AddYears(-5);
		private ulong m_minHopTimeJumpInitMs2000            = 0;
		private ulong m_maxHopTimeJumpInitMs2000            = 0;
		/// <summary>
		/// False until CheckHopMode has tried to build hop borders since the last reset.
		/// </summary>
		private bool m_hopDataChecked                       = false;


		/// <summary>
		/// While true, line collection changes are queued instead of applied.
		/// </summary>
		private bool m_supendingLayout                      = false;
		/// <summary>
		/// Queued changes, replayed in arrival order when suspension ends.
		/// </summary>
		private ArrayList m_LineCollectionChangedQueue      = new ArrayList();
		/// <summary>
		/// Immutable pair of action and line, recorded for replay.
		/// </summary>
		private class LineCollectionChangedItem
		{
			private TLLineCollection.Action m_action;
			private ILine m_line;

			public TLLineCollection.Action Action
			{
				get { return m_action; }
			}
			public ILine Line
			{
				get { return m_line; }
			}

			public LineCollectionChangedItem(TLLineCollection.Action action, ILine line)
			{
				m_action = action;
				m_line = line;
			}
		}
		#endregion Members

		#region Properties

		/// <summary>
		/// Returns the current item collection, the same one as Timelines. Collapsing and
		/// reordering replace it, so a reference held from earlier no longer tracks the rows.
		/// </summary>
		public TLItemCollection TLItmes
		{
			get{return tlItems;}
		}

		public TLAppearanceProvider TLAppearanceProvider
		{ 
			get {return m_tlAppearanceProvider;}
		}

		public bool SupendingLayout
		{
			get {return m_supendingLayout;}
			set 
			{
				m_supendingLayout = value;
				// The flag is cleared first, so each replayed change goes straight through
				// lines_CollectionChanged instead of being queued again; afterwards the items are
				// reordered to match the lines.
				if (value == false)
				{
					lock(m_LineCollectionChangedQueue)
					{
						while(m_LineCollectionChangedQueue.Count>0)
						{
							lines_CollectionChanged(
								(m_LineCollectionChangedQueue[0] as LineCollectionChangedItem).Action,
								(m_LineCollectionChangedQueue[0] as LineCollectionChangedItem).Line);
							// Removed only after it has been handled, so index 0 is always the
							// next pending change.
							m_LineCollectionChangedQueue.RemoveAt(0);
						}
					}

					SupendingLayout_UpdateTLItmes();
				}
			}
		}

		public MarkTypes HopFilter
		{
			get {lock(m_hopFilterLock){ return m_hopFilter; }}
			// The mask is also pushed to the static TLHopSearch.HopFilter, so that search runs
			// with the same mask.
			set {lock(m_hopFilterLock){ m_hopFilter = value;TLHopSearch.HopFilter = value; }}
		}

	
		# region get/set property SelectionStart

		/// <value>DateTime</value>
		public DateTime SelectionStart
		{
			get{return selectionStart;}
			// Selection mode is active exactly when start and end differ. SelectionChanged always
			// receives the earlier time first; for example, start 10:05 with end 10:00 raises
			// (10:00, 10:05). The selected slices are then rebuilt.
			set
			{
				selectionStart = value;
				if(selectionStart != selectionEnd)
				{
					selectionModeActive = true;
				}
				else
				{
					selectionModeActive = false;
				}
				
				if(SelectionChanged != null)
				{
					if(selectionStart < selectionEnd)
					{
						SelectionChanged(selectionStart, selectionEnd);
					}
					else
					{
						SelectionChanged(selectionEnd, selectionStart);
					}
				}

				ClearSelectedSlices();
				if (selectionModeActive)
					FillSelectedSlices();
				Invalidate();
			}
		}
		#endregion

		# region get/set property SelectionEnd

		/// <value>DateTime</value>
		public DateTime SelectionEnd
		{
			get{return selectionEnd;}
			set
			{
				// Same rules as SelectionStart: mode follows start != end, the event gets ordered
				// bounds, and the slices are rebuilt.
				selectionEnd = value;
				if(selectionStart != selectionEnd)
				{
					selectionModeActive = true;
				}
				else
				{
					selectionModeActive = false;
				}

				if(SelectionChanged != null)
				{
					if(selectionStart < selectionEnd)
					{
						SelectionChanged(selectionStart, selectionEnd);
					}
					else
					{
						SelectionChanged(selectionEnd, selectionStart);
					}
				}

				ClearSelectedSlices();
				if (selectionModeActive)
					FillSelectedSlices();
				Invalidate();
			}
		}
		#endregion

		
		#region get property HoveredMarks

		/// <value>MarkTypes</value>
		public MarkTypes HoveredMarks
		{
			get {return hoveredMarks;}
		}
		#endregion
		#region getProperty StatusText
		public string HoveredMarkText
		{
			// Text is returned only while the last right press hit a bookmark; otherwise it is
			// empty.
			get {
				if((hoveredMarks & MarkTypes.Bookmark) == MarkTypes.Bookmark)
					return hoveredMarkText;
				else
					return "";}
		}

		public Time64 HoveredPosition
		{
			// Returns the start of the bookmark hit, or else the time under the last known pointer
			// x.
			get 
			{
				if((hoveredMarks & MarkTypes.Bookmark) == MarkTypes.Bookmark) 
					return hoveredPositionMouseDown;

				DateTime time;
				lock(mouseLock)
				{
					time = TimelineScale.toTime(mouseX);
				}
				Time64 ret = new Time64Class();
				ret.UTC = time;
				return ret;
			}
		}

		public ILineCollection HoveredLine
		{
			// When collapsed, every line counts as hovered. Otherwise row heights are summed from
			// below the scale; with a scale height of 20 and rows of 30, mouseY 65 falls in row 1
			// (50 ≤ 65 < 80). A miss returns an empty collection.
			get
			{
				lock(tlItems)
				{
					FillSelectedSlices();
					if(collapsed == true)
					{
						return lines;
					}
					else
					{
						int j;
						bool HoveredLine = false; //wurde die gehoverte Line überhaupt gefunden?
						lock(mouseLock)
						{
							int i = TimelineScale.Height;
							for(j = scrollbar.Value; j < tlItems.Count; j++)
							{
								if(i <= mouseY && mouseY < tlItems[j].m_height + i)
								{
									HoveredLine = true;
									break;
								}
								else if(j == tlItems.Count - 1)
								{
									// Last row reached without a hit.
									break;
								}
								i = i + tlItems[j].m_height;
							}
						}
						if(HoveredLine == true)
						{
							return new TLLineCollection(tlItems[j].FirstLine);
						}
						else
						{
							return new TLLineCollection();
						}
					}
				}
			}
		}
		#endregion

		# region get/set property CameraArea

		public TLCameraArea CameraArea
		{
			get{return cameraArea;}
			set
			{
				cameraArea = value;
			}
		}
		#endregion

		#region get property Range

		/// <summary>
		/// Visible time range as reported by the scale.
		/// </summary>
		public TimeInterval Range
		{
			get
			{
				return scale.ActualRange;
			}
		}
		#endregion

		#region get/set property Collapsed
		public bool Collapsed
		{
			get
			{
				return collapsed;
			}
			set
			{
				// The flag is stored before the early returns, so it reflects the requested state
				// even when no rebuild happens.
				collapsed = value;
				if(tlItems == null)
				{
					return;
				}
				//es gibt nur eine Zeile, oder nur eine Zeile
				if(value == true && tlItems.Count < 2)
				{
					return;
				}
				//es gibt nur eine Zeile, oder nur eine Zeile
				if(value == false && tlItems.Count != 1)
				{
					return;
				}
				lock(tlItems)
				{
					// Built aside and swapped in under the lock. Line order is kept: merging
					// concatenates all lines into one item, and splitting makes one item per line.
					TLItemCollection newTlItems = new TLItemCollection();
					if(value == true)
					{
						TLLineCollection firstLines = new TLLineCollection();
						for(int i = 0; i < tlItems.Count; i++)
						{
							for(int j = 0; j < tlItems[i].lines.Count; j++)
							{
								firstLines.Add(tlItems[i].lines[j]);
							}
						}
						newTlItems.Add(new TLItem(firstLines, this));
					}
					else
					{
						for(int i = 0; i < tlItems.Count; i++)
						{
							for(int j = 0; j < tlItems[i].lines.Count; j++)
							{
								newTlItems.Add(new TLItem(new TLLineCollection(tlItems[i].lines[j]), this));
							}
						}
					}
					tlItems = newTlItems;
				}
				// One scroll step per item, so the maximum is the count minus one.
				scrollbar.Maximum = tlItems.Count -1;
				FitTimeLineItems();
				if(CameraArea != null)
				{
					CameraArea.Invalidate();
				}
			}
		}
		#endregion

		/// <summary>
		/// The controller that Play, Step and Seek drive; its playback time and speed reports are
		/// followed from here on.
		/// </summary>
		public IPlaybackController PlaybackController
		{
			get { return m_playbackController; }
			set
			{
				if (m_playbackControllerEvents != null)
				{
					m_playbackControllerEvents.PlaybackTime -= PlaybackController_PlaybackTime;
					m_playbackControllerEvents.PlaybackSpeed -= PlaybackController_PlaybackSpeed;
				}
				m_playbackController = value;
				m_playbackControllerEvents = value as _IPlaybackControllerEvents_Event;
				if (m_playbackControllerEvents != null)
				{
					m_playbackControllerEvents.PlaybackTime += PlaybackController_PlaybackTime;
					m_playbackControllerEvents.PlaybackSpeed += PlaybackController_PlaybackSpeed;
				}
			}
		}

		#region get property TimelineScale
		public TLScale TimelineScale
		{
			get
			{
				return scale;
			}
		}
		#endregion

		#region get property TimelineScrollbar
		public TLVScrollbar TimelineScrollbar
		{
			get{return scrollbar;}
		}
		#endregion

		#region get property Timelines
		public TLItemCollection Timelines
		{
			get{return tlItems;}
		}
		#endregion

		#endregion Properties

		#region Constructors
		/// <summary>
		/// Requires a non-null line collection and appearance, because both are subscribed to right
		/// away.
		/// </summary>
		public TLArea(TLLineCollection lines, TLAppearance appearance) : base()
		{
			m_tlAppearance = appearance;
			m_tlAppearance.AppearanceChanged += new TLAppearance.AppearanceChangedEvent(m_tlAppearance_AppearanceChanged);
			m_tlAppearanceProvider = new TLAppearanceProvider();
			// The provider is filled before the panel can paint.
			UpdateAppearance(appearance);
			InitializeComponent();
			// Custom painting with double buffering, so the rows and overlays repaint without
			// flicker.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserMouse, true);

			scrollbar = new TLVScrollbar(this, m_tlAppearance);
			scrollbar.Dock = DockStyle.Right;
			scrollbar.Maximum = 0;
			scrollbar.Minimum = 0;
			scrollbar.Value = 0;
			scrollbar.ValueChanged += new EventHandler(scrollbar_ValueChanged);
			Controls.Add(scrollbar);
			
			scale = new TLScale(this, appearance);
			scale.Dock = DockStyle.Top;
			scale.Scroll += new TLScale.ScrollEvent(this.scale_Scroll);
			Controls.Add(scale);

			//Die Referenz zu der Zeile zuweisen.
			this.lines = lines;

			//die methode muss in regelmaessigen Abstaenden updaten
			lines.CollectionChanged += new TLLineCollection.CollectionChangedEvent(lines_CollectionChanged);

			//die methode muss in regelmaessigen Abstaenden updaten
			TLDatabaseReader.DataChanged += new TLDatabaseReader.DataChangedEvent(TLDatabaseReader_DataChanged);			


			scale.Paint += new PaintEventHandler(scale_Paint);

			tlItems = new TLItemCollection();
			// Also static events, unsubscribed in Dispose for the same reason.
			TLHopSearch.HopSearchFinished +=new TLHopSearch.HopSearchFinishedEvent(TLHopSearch_HopSearchFinished);

			TLLine.MarkDataChanged +=new TLLine.MarkDataChangedEvent(TLLine_MarkDataChanged);
			scale.MouseUp +=new MouseEventHandler(scale_MouseUp);
		}
		#endregion Constructors

		#region Destructors

		/// <summary>
		/// Removing a newly created delegate works because delegates compare equal when their
		/// target and method match. Without these removals the static events would keep calling a
		/// disposed panel.
		/// </summary>
		override protected void Dispose( bool disposing)
		{
			if (disposing)
			{
				m_tlAppearance.AppearanceChanged -= new TLAppearance.AppearanceChangedEvent(m_tlAppearance_AppearanceChanged);
				scrollbar.ValueChanged -= new EventHandler(scrollbar_ValueChanged);
				scale.Scroll -= new TLScale.ScrollEvent(this.scale_Scroll);
				lines.CollectionChanged -= new TLLineCollection.CollectionChangedEvent(lines_CollectionChanged);
				TLDatabaseReader.DataChanged -= new TLDatabaseReader.DataChangedEvent(TLDatabaseReader_DataChanged);			
				scale.Paint -= new PaintEventHandler(scale_Paint);
				TLHopSearch.HopSearchFinished -=new TLHopSearch.HopSearchFinishedEvent(TLHopSearch_HopSearchFinished);
				TLLine.MarkDataChanged -=new TLLine.MarkDataChangedEvent(TLLine_MarkDataChanged);
				scale.MouseUp -=new MouseEventHandler(scale_MouseUp);
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion Destructors

		#region Methods
		#region Private Methods
		private void InitializeComponent()
		{		
			components = new System.ComponentModel.Container ();
		}

		/// <summary>
		/// Holds the appearance lock and then the item lock, so neither the brushes nor the item
		/// list change while a frame is drawn.
		/// </summary>
		override protected void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			lock(m_updateAppearanceLock)
			{
				lock(tlItems)
				{
					//Zeichne die Zeilen zwischen oberkante(y=scale.Height) und unterkante(y=this.Height) des Fensters
					bool WeHaveMoreTimelineItemsThanFitInTheVisibleArea = false;//ist die Zeilenanzahl zu groß für das verfügbare Fenster?
					// Rows start directly below the scale and are drawn from the first scrolled-to
					// item downward.
					int i = scale.Height;
					for(int j = scrollbar.Value; j < tlItems.Count; j++)
					{
						// m_top is recorded here, so hit tests based on it reflect the last paint.
						tlItems[j].m_top = i;
						i = i + tlItems[j].m_height;
						tlItems[j].Paint(e);
						// Stops after the first row whose top lies beyond the height minus the
						// scale height; reaching that point means the rows overflow.
						if(i - tlItems[j].m_height > this.Height - TimelineScale.Height)
						{
							WeHaveMoreTimelineItemsThanFitInTheVisibleArea = true;
							break;
						}
					}

					// The scrollbar stays visible while scrolled down, even when the remaining
					// rows fit, so the user can scroll back up.
					if(scrollbar.Value != 0) //der Scrollbalken wurde hochgescrollt und ist somit nicht an seinem höchsten punkt
					{
						WeHaveMoreTimelineItemsThanFitInTheVisibleArea = true;
					}

					scrollbar.Visible = WeHaveMoreTimelineItemsThanFitInTheVisibleArea;

					//Zeichne die vertikale Linie(Time)
					if(!TimelineScale.m_positionValid)
					{
						return;
					}
					Graphics g = e.Graphics;
					TimeInterval ti = TimelineScale.m_time;
					if(!(TimelineScale.Position < ti.begin || TimelineScale.Position > ti.end))
					{	
						int x = TimelineScale.toX(TimelineScale.Position);

						g.FillRectangle(this.TLAppearanceProvider.HarilineBrush, x, TimelineScale.Height, 1, this.Height - TimelineScale.Height);
					}

					//Zeichne die horizontale Markierung
					if(selectionModeActive)
					{
						int selectionStartX;
						int selectionEndX;
						// Drawing needs left ≤ right whatever direction the selection was dragged.
						if(selectionEnd > selectionStart)
						{
							selectionStartX = TimelineScale.toX(selectionStart);
							selectionEndX = TimelineScale.toX(selectionEnd);
						}
						else
						{
							selectionEndX = TimelineScale.toX(selectionStart);
							selectionStartX = TimelineScale.toX(selectionEnd);
						}
						// Each edge is clamped to 0..Width, so a selection reaching beyond the
						// view fills only the visible part.
						if(selectionStartX < 0)
						{
							selectionStartX = 0;
						}
						else if(selectionStartX > this.Width)
						{
							selectionStartX = this.Width;
						}
						if(selectionEndX > this.Width)
						{
							selectionEndX = this.Width;
						}
						else if(selectionEndX < 0)
                        {
							selectionEndX = 0;
                        }
						g.FillRectangle(this.TLAppearanceProvider.MarkBrushSelection, selectionStartX, scale.Height, selectionEndX - selectionStartX, this.Height - scale.Height);
						if(searchStarted)
						{
							if(searchIntern == true)
							{
								// Internal search progress is the integer mean of the row
								// progresses; rows at 100, 50 and 0 give 50.
								int sum = 0;
								for(int i2 = 0; i2 < tlItems.Count; i2++)
								{
									sum = sum + tlItems[i2].Progress;
								}
								if(tlItems.Count == 0)
								{
									searchProgress = 0;
								}
								else
								{
									searchProgress = sum / tlItems.Count;
								}

								// Reaching 100 ends the search, so the overlay disappears on the
								// next paint.
								if(searchProgress >= 100)
								{
									searchStarted = false;
								}
							}

							//Suchanzeige
							if(searchProgressDirectionIsForward == true)
							{
								selectionStartX = selectionStartX + (int)((selectionEndX - selectionStartX) * (searchProgress / 100.0));
								g.FillRectangle(this.TLAppearanceProvider.ProgressBrush, selectionStartX, scale.Height, selectionEndX - selectionStartX, this.Height - scale.Height);
							}
							else
							{
								// Backward progress shrinks from the right instead: the same
								// numbers shade 100..250.
								selectionEndX = selectionEndX - (int)((selectionEndX - selectionStartX) * (searchProgress / 100.0));
								g.FillRectangle(this.TLAppearanceProvider.ProgressBrush, selectionStartX, scale.Height, selectionEndX - selectionStartX, this.Height - scale.Height);
							}
						}
					}
				}
			}
			base.OnPaint(e);
		}

		/// <summary>
		/// Converts a time to a pixel column using the scale.
		/// </summary>
		public int toX(DateTime time)
		{
			int x = scale.toX(time);
			return x;
		}

		// Die Zeilen werden geupdated: Datenbankzugriff erfolgreich
		private void TLDatabaseReader_DataChanged()
		{
			this.Invalidate();
		}

		/// <summary>
		/// Rows repaint whenever the scale paints, so the rows follow any change of the scale
		/// range.
		/// </summary>
		private void scale_Paint(object sender , PaintEventArgs e)
		{
			Invalidate();
		}


		#region TLAppearance Stuff
		/// <summary>
		/// Refreshes the provider from the stored appearance field rather than from the argument.
		/// </summary>
		private void UpdateAppearance(TLAppearance appearance)
		{
			lock(m_updateAppearanceLock)
			{
				m_tlAppearanceProvider.UpdateApperance(m_tlAppearance);
			}
		}

		private void m_tlAppearance_AppearanceChanged(TLAppearance appearance)
		{
			UpdateAppearance(appearance);
		}
		#endregion 

		private void SupendingLayout_UpdateTLItmes()
		{
			// Reorders items to follow the order of lines. An item whose first line is no longer
			// in lines is dropped, and a collapsed single item is kept as it is.
			TLItemCollection newTlItems = new TLItemCollection();

			lock(tlItems)
			{
				if ( Collapsed == true)
				{
					newTlItems = tlItems;
				}
				else
				{
					for (int j = 0; j < lines.Count; j ++)
					{
						for (int i = 0; i < tlItems.Count; i++)
						{
							if (tlItems[i].FirstLine == lines[j])
							{
								newTlItems.Add(tlItems[i]);
								break;
							}
						}
					}
				}

				tlItems = newTlItems;
				if(CameraArea != null)
				{
					CameraArea.Invalidate();
				}
			}
						
		}
		//Wird aufgerufen wenn eine Zeile hinzugefügt oder entfernt wird
		//line ist die TLLine die von dem Event betroffen ist.
		private void lines_CollectionChanged(TLLineCollection.Action action, ILine line)
		{
			if(SupendingLayout)
			{
				lock(m_LineCollectionChangedQueue)
				{
					m_LineCollectionChangedQueue.Add(
						new LineCollectionChangedItem(action, line)
						);
				}
				return;
			}
		//////////////// also das eigentliche event ...
			lock(tlItems)
			{
				if(Collapsed == false)
				{
					switch(action)
					{
						case TLLineCollection.Action.Add:
						{
							// Every track reader of the added line gets the line before its item
							// is built.
							for (int i = 0; i < line.Tracks.Count; i ++)
							{
								(line.Tracks[i] as TLTrack).DatabaseReader.Line = line as TLLine;
							}

							//Die TLItemCollection wird um ein neues TLItem erweitert
							tlItems.Add(new TLItem(new TLLineCollection(line), this));
							scrollbar.Maximum = tlItems.Count - 1;
							break;
						}
						case TLLineCollection.Action.Remove:
						{
							for(int i = 0; i < tlItems.Count; i ++)
							{
								if(tlItems[i].FirstLine == line)
								{
									tlItems[i].Dispose();
									tlItems.RemoveAt(i);
									break;
								}
							}
							// Refits after a removal, so the scrollbar does not leave empty space
							// under the last row; with no row left it stays at 0.
							scrollbar.Maximum = Math.Max(0, tlItems.Count -1);
							FitTimeLineItems();
							break;
						}
					}
					this.Invalidate();
				}
				else //wenn collpased ist
				{
						
					switch(action)
					{
						case TLLineCollection.Action.Add:
						{
							for (int i = 0; i < line.Tracks.Count; i ++)
							{
								(line.Tracks[i] as TLTrack).DatabaseReader.Line = line as TLLine;
							}

							// The first line while collapsed gets its own item; later lines
							// rebuild one merged item from all existing lines plus the new one.
							if(tlItems.Count == 0)
							{
								tlItems.Add(new TLItem(new TLLineCollection(line), this));
							}
							else 
							{
								TLItemCollection newTlItems = new TLItemCollection();
								TLLineCollection newTlLines = new TLLineCollection();
								for(int i = 0; i < tlItems.Count; i++)
								{
									for (int j = 0; j < tlItems[i].lines.Count; j++)
									{
										newTlLines.Add(tlItems[i].lines[j]);
									}
								}
								newTlLines.Add(line);

								newTlItems.Add(new TLItem(newTlLines, this));
								tlItems = newTlItems;
							}
							break;
						}
						case TLLineCollection.Action.Remove:
						{	
							// The index advances only when no item was removed, because RemoveAt
							// shifts the next item into position i.
							for(int i = 0; i < tlItems.Count; )
							{
								bool itemRemoved = false;
								for(int j = 0; j < tlItems[i].lines.Count; j++)
								{
									if(tlItems[i].lines[j] == line)
									{
										tlItems[i].lines.RemoveAt(j);
										if(tlItems[i].lines.Count == 0)
										{
											tlItems[i].Dispose();
											tlItems.RemoveAt(i);
											itemRemoved = true;
											break;
										}
									}
								}
								if(itemRemoved == false)
								{
									i ++;
								}
							}
							break;
						}
					}
					// Keeps the scroll range at one step per item after either action.
					scrollbar.Maximum = tlItems.Count -1;
					this.Invalidate();
				}
			}

			if(CameraArea != null)
			{
				CameraArea.Invalidate();
			}
		}

		/// <summary>
		/// Ignored while a search is running. An internal search starts on every item and its
		/// progress is averaged in OnPaint; an external one shows only what SearchProgress
		/// supplies.
		/// </summary>
		public void SearchStart(MarkTypes type, bool intern)
		{
			//versuch abbrechen wenn bereits eine andere suche stattfindet
			if(searchStarted == true)
			{
				return;
			}

			searchIntern		= intern;
			searchStarted		= true;
			searchProgress		= 0;
			Cursor				= System.Windows.Forms.Cursors.Default;
			if(intern == true)
			{
				searchProgressDirectionIsForward	= true;
				if(tlItems != null)
				{
					for(int i = 0; i < tlItems.Count; i++)
					{
						tlItems[i].SearchStart(type);
					}
				}

			}
		}

		public void SearchStop()
		{
			//falls die Suche intern läuft muss sie beendet werden sobald die floats kommen
			if(searchIntern == true && tlItems != null)
			{
				for(int i = 0; i < tlItems.Count; i++)
				{
					tlItems[i].SearchStop();
				}
			}

			searchStarted		= false;
			Invalidate();
		}

		/// <summary>
		/// Progress reported by an external search; the value 100 ends the search display.
		/// </summary>
		public void SearchProgress(int progress, bool paintDirectionIsForward)
		{
			
			searchProgress		= progress;
			searchProgressDirectionIsForward	= paintDirectionIsForward;
			if(progress == 100)
			{
				searchStarted	= false;
			}
			Invalidate();
		}
		#endregion

		#region EventHandling

		override protected void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			// A right press records which bookmarks and whether the selection lie under the
			// pointer, for HoveredMarks, HoveredMarkText and HoveredPosition.
			if(e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				lock(mouseLock)
				{
					mouseY = e.Y;
					mouseX = e.X;
					hoveredMarks = MarkTypes.No;
					for(int j = 0; j < lines.Count; j++)
					{
						for(int i = 0; i < lines[j].Marks.Count; i++)
						{
							// Only bookmarks take part in the hit test; every other type skips to
							// the next mark.
							switch(lines[j].Marks[i].Type)
							{
								case MarkTypes.Bookmark:
								{
									break;
								}

								default:
								{
									continue;
								}
							}

							int x;
				
							x = TimelineScale.toX(lines[j].Marks[i].TimeInterval.Start.UTC);
							// A bookmark counts within 3 pixels either side. When several match,
							// the last one checked supplies the position and text.
							if(Math.Abs(mouseX - x) <= 3)
							{
								hoveredMarks |= lines[j].Marks[i].Type;
								hoveredPositionMouseDown = lines[j].Marks[i].TimeInterval.Start;
								hoveredMarkText = lines[j].Marks[i].Text;	
							}
						}
						foreach(TLTrack tlTrack in lines[j].Tracks)
						{
							if(tlTrack != null && tlTrack.DatabaseReader != null && tlTrack.DatabaseReader.HopBuffer != null)
							{
								foreach(IMark mark in tlTrack.DatabaseReader.HopBuffer)
								{
									if(mark.Type == MarkTypes.Bookmark)
									{
										int x;
				
										x = TimelineScale.toX(mark.TimeInterval.Start.UTC);
										// Bookmarks in the track hop buffers are tested the same
										// way as the line marks.
										if(Math.Abs(mouseX - x) <= 3)
										{
											hoveredMarks |= mark.Type;
											hoveredPositionMouseDown = mark.TimeInterval.Start;
											hoveredMarkText = mark.Text;
										}
									}
								}
							}
						}
					}

					DateTime time = TimelineScale.toTime(e.X);
					// Either order of start and end is accepted.
					if((selectionStart <= time && time <= selectionEnd)
					|| (selectionEnd <= time && time <= selectionStart))
					{
						hoveredMarks |= MarkTypes.Selection;
					}
				}
			}
			if(e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				mouseDown = true;
				DateTime seekTime = TimelineScale.toTime(e.X);
				m_lastMouseDownPosX = e.X;

				DateTime timenow = DateTime.Now;
				// A press within 100 ms of the previous press does not seek again, so a double
				// click seeks once.
				if((timenow - m_lastMouseDown).TotalMilliseconds > 100 )
				{
					Seek(seekTime);
				}
				m_lastMouseDown = timenow;

				if(searchStarted == false)
				{
					mouseXSelection = e.X;
					// A press on a hovered edge moves that edge; any other press starts a new
					// empty selection at the seek time.
					if(selectionStartHovered == true)
					{
						selectionStart = TimelineScale.toTime(e.X);
					}
					else if(selectionEndHovered == true)
					{
						selectionEnd = TimelineScale.toTime(e.X);
					}
					else
					{
						selectionModeActive = false;
						selectionStart = seekTime;
						selectionEnd = seekTime;
					}
				}
			}
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Completes a drag: the edge being moved, or else the end of a new selection, takes the
		/// release time.
		/// </summary>
		override protected void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			mouseDown = false;

			if(e.Button == MouseButtons.Left && searchStarted == false)
			{
				if(selectionStartHovered == true)
				{
					selectionStart = TimelineScale.toTime(e.X);
				}
				else if(selectionEndHovered == true)
				{
					selectionEnd = TimelineScale.toTime(e.X);
				}
				else
				{
					selectionEnd = TimelineScale.toTime(e.X);
				}


				// A non-empty active selection is published with ordered bounds and marks
				// throwDeselectEvent.
				if((selectionEnd != selectionStart) && (selectionModeActive))
				{
					FillSelectedSlices();

					if(SelectionChanged != null)
					{
						throwDeselectEvent = true;
						if(selectionStart < selectionEnd)
						{
							SelectionChanged(selectionStart, selectionEnd);
						}
						else
						{
							SelectionChanged(selectionEnd, selectionStart);
						}
					}
				}

				//Scratchmodus aufheben
				if(m_scratchSpeedHandlingOn)
				{
					m_scratchSpeedHandlingOn = false;
					Play(m_scratchBeforeSpeed);
				}

				//hier nochmal den Select Event fire an FilterControl schicken ... 
				if(throwDeselectEvent == true && selectionModeActive == false)
				{
					ClearSelectedSlices();
					if(SelectionChanged != null)
					{
						throwDeselectEvent = false;
						SelectionChanged(selectionStart, selectionEnd);
					}
				}

				if(selectionEnd == selectionStart)
				{
					selectionModeActive = false;
				}
			}

			base.OnMouseUp(e);

		}

		override protected void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			// Moving the pointer over the rows, outside the scale and scrollbar, takes focus;
			// OnMouseWheel only acts while the panel is focused.
			mouseX				= e.X;
			mouseY				= e.Y;

			if(!Focused && mouseY > TimelineScale.Height && mouseX < Width - scrollbar.Width)
			{
				Focus();
			}

			//scratch mode on if mouse button
			if((mouseDown == true) && ((Math.Abs(m_lastMouseDownPosX - e.X)) > 2) )
			{
				if((m_scratchSpeedHandlingOn == false) && (m_playbackSpeed != 0))
				{
					m_scratchSpeedHandlingOn = true;
					m_scratchBeforeSpeed = m_playbackSpeed;
					Play(0);
				}
				Seek(TimelineScale.toTime(e.X));
				m_lastMouseDownPosX = e.X;
			}

			if( m_tlAppearance.SelectionEnabled == true)
			{
				if(e.Button == MouseButtons.Left && searchStarted == false)
				{
					if(selectionModeActive == false)
					{
						// Within ±5 pixels of the press point the selection stays inactive, so a
						// plain click does not select.
						if (mouseXSelection - 5 <= e.X && e.X <= mouseXSelection + 5)
						{
						}
						else
						{
							selectionModeActive = true;
						}
					}

					// While no edge is hovered, the end of an active selection follows the
					// pointer.
					if(selectionStartHovered == false && selectionEndHovered == false)
					{
						if(selectionModeActive == true)
						{
							selectionEnd = TimelineScale.toTime(e.X);
						}
					}

									
					if(selectionStartHovered == true)
					{
						selectionStart = TimelineScale.toTime(e.X);
					}

					if(selectionEndHovered == true)
					{
						selectionEnd = TimelineScale.toTime(e.X);
					}
				}

				// With no button held, hovering within 5 pixels of an edge of a non-empty
				// selection shows the resize cursor and picks that edge for the next press; start
				// is checked before end.
				if(e.Button == MouseButtons.None)
				{
					int selectionStartX	= TimelineScale.toX(selectionStart);
					int selectionEndX	= TimelineScale.toX(selectionEnd);

					if(e.X - 5 <= selectionStartX && selectionStartX <= e.X + 5
						&& selectionStart != selectionEnd && selectionModeActive == true
						&& searchStarted == false)
					{
						Cursor = System.Windows.Forms.Cursors.SizeWE;
						selectionStartHovered = true;
						selectionEndHovered = false;
					}
					else if(e.X - 5 <= selectionEndX && selectionEndX <= e.X + 5
						&& selectionStart != selectionEnd && selectionModeActive == true
						&& searchStarted == false)
					{
						Cursor = System.Windows.Forms.Cursors.SizeWE;
						selectionStartHovered = false;
						selectionEndHovered = true;
					}
					else
					{
						Cursor = System.Windows.Forms.Cursors.Default;
						selectionStartHovered = false;
						selectionEndHovered = false;
					}			
				}
			}

			base.OnMouseMove(e);
		}
		
		override protected void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
		{
			// The wheel is handled only with a controller set, while focused, and not while Shift
			// and Control are both held; the event is marked handled.
			if(m_playbackController != null
				&& Control.ModifierKeys != (Keys.Shift | Keys.Control)
				&& Focused)
			{
				((HandledMouseEventArgs)e).Handled = true;
				if(m_playbackSpeed != 0 )
				{
					// While playing, each notch changes speed by 20 and never stops on a rate
					// below 20. From 20, one notch down gives 0, which becomes -20; from 10, one
					// notch down gives -10, which becomes -20.
					int rate = m_playbackSpeed + (e.Delta > 0 ? 20 : -20);
					if( Math.Abs(rate) < 20)
					{
						rate = e.Delta > 0 ? 20 : -20;
					}
					Play(rate);
				}
				else if(e.Delta > 0)
				{
					// While paused, each notch steps one frame forward or back.
					Step(1);
				}
				else
				{
					Step(-1);
				}
			}

			base.OnMouseWheel (e);
		}

		public void Play(int speed)
		{
			// The speed is stored even without a controller, so later wheel and step handling use
			// it.
			m_playbackSpeed = speed;
			if(m_playbackController != null)
			{
				m_playbackController.Play(speed);

			}
		}

		//short cut functions for Stepping event
		int stepping = 0;
		/// <summary>
		/// Each call waits 333 ms and raises StepPerformed only when no later call came in
		/// meanwhile. Three notches within 333 ms give one event, after the last notch.
		/// </summary>
		async private void Stepping()
		{
			stepping++;
			int mystep = stepping;
			await System.Threading.Tasks.Task.Delay(333);
			if(stepping > 0 && mystep == stepping)
			{
				stepping = 0;
				if(StepPerformed != null)
				{//jetzt send endtime
					StepPerformed();
				}
			}
		}
		/// <summary>
		/// Raises SteppingStarted first, then steps through the controller; any exception from
		/// these calls is swallowed.
		/// </summary>
		public void Step(int steps)
		{
			try
			{
				if(m_playbackController != null)
				{
					if(SteppingStarted != null)
					{
						SteppingStarted();
					}

					// A step while playing pauses, steps and then resumes at the same speed.
					if(m_playbackSpeed != 0)
					{
						m_playbackController.Play(0);
						m_playbackController.Step(null, steps);
						m_playbackController.Play(m_playbackSpeed);
					}
					else
					{
						m_playbackController.Step(null, steps);
					}
					Stepping();
				}
			}
			catch (Exception){}
		}

		public void Seek(DateTime time)
		{
			// m_seeking is set before the seek, so the next playback time report raises
			// SeekPerformed instead of running the hop check.
			m_seeking = true;
			if(m_playbackController != null)
			{
				// With a hop filter active, the target may be moved to the next matching span.
				CheckHopMode(ref time);

				Time64 seekTime = new Time64Class();
				// When the visible range exceeds five minutes the target drops its milliseconds:
				// 12:00:03.750 becomes 12:00:03.
				if(Range.Length.TotalMinutes > 5)
				{
					seekTime.UTC = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, 0);
				}
				else
				{
					seekTime.UTC = time;
				}
				// Hop borders are recomputed around the new position on a later check.
				ResetHopValue();
				scale.ActionStart = DateTime.Now.AddSeconds(-10);
				m_playbackController.Seek(seekTime);
			}
		}

		public void SeekLastRecordingPosition(int offsetinSec)
		{
			ulong newTimems2000 = Time.getms2000(DateTime.Now.AddYears(-5));

			for(int i = 0; i < tlItems.Count; i++)
			{
				TLItem tlItem = tlItems[i];
				for(int k = 0; k < tlItem.lines.Count; k++)
				{
					for(int j = 0; j < tlItems[i].lines[k].Tracks.Count; j++)
					{
						TLTrack thatTrack = tlItems[i].lines[k].Tracks[j] as TLTrack;
						TLMarkCollection recordedMarks = thatTrack.DatabaseReader.MarksVideoRecorded;
						for(int l = 0; l < recordedMarks.Count; l++)
						{
							TLMark mark = recordedMarks[l] as TLMark;
							if((mark.Type & MarkTypes.NormalRecording) != 0)
							{
								ulong startTimems2000 = mark.StartUTCMsec2000Offset;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Jumps to the latest matching mark start before the position, with the 2-second repeat
		/// rule on.
		/// </summary>
		public void SeekPreviousMark(MarkTypes mark)
		{
			SeekPreviousMark(mark, false, true);
		}

		/// <summary>
		/// Picks the greatest mark start below the reference time, considering both line marks and
		/// hop buffer marks. A start of five years back serves as the "nothing found" sentinel.
		/// </summary>
		private void SeekPreviousMark(MarkTypes mark, bool pauseAfterLastMark, bool delayClickHanding)
		{
			DateTime posTime;
			ulong posms2000 = 0;
			//Quick hack: some controls will get 'double' jump because of the order
			//the change signals are fired. The workaround will avoid doubles
			//if a user clicks to the control's button very fast.
			if(delayClickHanding)
			{
				TimeSpan delta = DateTime.Now - lastSearch;
				if(delta.TotalSeconds > 2)
				{
					posTime = TimelineScale.Position;
				}
				else
				{
					posTime = lastValidTime;
				}
			}
			else
			{
				posTime = TimelineScale.Position;
			}
			posms2000 = Time.getms2000(posTime);
			lastSearch = DateTime.Now;

			DateTime butFirstHighTime = DateTime.Now.AddYears(-5);
			ulong butFirstHighTimems2000 = Time.getms2000(butFirstHighTime);
			ulong newTimems2000 = butFirstHighTimems2000;

			for(int i = 0; i < tlItems.Count; i++)
			{
				TLItem tlItem = tlItems[i];
				for(int l = 0; l < tlItem.lines.Count; l++)
				{
					ILine line = tlItem.lines[l];
					for(int j = 0; j < line.Marks.Count; j++)
					{
						TLMark lineMark = line.Marks[j] as TLMark;
						// A mark passes when all of its type bits lie in the requested mask: bits
						// A pass mask A|B, while bits A|C do not.
						if((lineMark.Type & mark) == lineMark.Type)
						{
							if(lineMark.StartUTCMsec2000Offset > butFirstHighTimems2000 && lineMark.StartUTCMsec2000Offset < posms2000)
							{
								butFirstHighTimems2000 = lineMark.StartUTCMsec2000Offset;
							}
						}
					}

					for(int k = 0; k < tlItems[i].lines[l].Tracks.Count; k++)
					{
						TLMarkCollection hopBuffer = (tlItems[i].lines[l].Tracks[k] as TLTrack).DatabaseReader.HopBuffer;
						for(int m = 0; m < hopBuffer.Count; m++)
						{
							TLMark bufferMark = hopBuffer[m] as TLMark;
							// Hop buffer marks must also lie within the timeline search filter of
							// the appearance.
							if((bufferMark.Type & mark) == bufferMark.Type && (bufferMark.Type & m_tlAppearanceProvider.TimelineSearchFilter) == bufferMark.Type)
							{
								if(bufferMark.StartUTCMsec2000Offset > butFirstHighTimems2000 && bufferMark.StartUTCMsec2000Offset < posms2000)
								{
									butFirstHighTimems2000 = bufferMark.StartUTCMsec2000Offset;
								}
							}
						}
					}
				}
			}

			// The sentinel unchanged means no earlier mark exists, and no seek happens.
			if(newTimems2000 != butFirstHighTimems2000)
			{
				DateTime newPosTime = Time.getTime(butFirstHighTimems2000);
				if((m_playbackSpeed <= 0 && posms2000 <= butFirstHighTimems2000) && pauseAfterLastMark)
				{
					return;
				}
				Seek(newPosTime);
				lastValidTime = newPosTime;
			}
		}

		/// <summary>
		/// Same search as SeekPreviousMark but over mark ends, with no repeat rule; CheckHopMode
		/// uses it when hopping backwards.
		/// </summary>
		private void SeekPreviousMarkEnd(MarkTypes mark)
		{
			ulong posms2000 = Time.getms2000(TimelineScale.Position);

			DateTime butFirstHighTime = DateTime.Now.AddYears(-5);
			ulong butFirstHighTimems2000 = Time.getms2000(butFirstHighTime);
			ulong newTimems2000 = butFirstHighTimems2000;

			for(int i = 0; i < tlItems.Count; i++)
			{
				TLItem tlItem = tlItems[i];
				for(int l = 0; l < tlItem.lines.Count; l++)
				{
					ILine line = tlItem.lines[l];
					for(int j = 0; j < line.Marks.Count; j++)
					{
						IMark lineMark = line.Marks[j];
						if((lineMark.Type & mark) == lineMark.Type)
						{
							if(lineMark.TimeInterval.EndUTCMsec2000 > butFirstHighTimems2000 && lineMark.TimeInterval.EndUTCMsec2000 < posms2000)
							{
								butFirstHighTimems2000 = lineMark.TimeInterval.EndUTCMsec2000;
							}
						}
					}

					for(int k = 0; k < tlItems[i].lines[l].Tracks.Count; k++)
					{
						TLMarkCollection hopBuffer = (tlItems[i].lines[l].Tracks[k] as TLTrack).DatabaseReader.HopBuffer;
						for(int m = 0; m < hopBuffer.Count; m++)
						{
							IMark bufferMark = hopBuffer[m];
							if((bufferMark.Type & mark) == bufferMark.Type && (bufferMark.Type & m_tlAppearanceProvider.TimelineSearchFilter) == bufferMark.Type)
							{
								if(bufferMark.TimeInterval.EndUTCMsec2000 > butFirstHighTimems2000 && bufferMark.TimeInterval.EndUTCMsec2000 < posms2000)
								{
									butFirstHighTimems2000 = bufferMark.TimeInterval.EndUTCMsec2000;
								}
							}
						}
					}
				}
			}

			if(newTimems2000 != butFirstHighTimems2000)
			{
				DateTime newPosTime = Time.getTime(butFirstHighTimems2000);
				if((m_playbackSpeed <= 0 && posms2000 <= butFirstHighTimems2000))
				{
					return;
				}
				Seek(newPosTime);
				lastValidTime = newPosTime;
			}
		}

		/// <summary>
		/// Jumps to the earliest matching mark start after the position, with the 2-second repeat
		/// rule on.
		/// </summary>
		public void SeekNextMark(MarkTypes mark)
		{
			SeekNextMark(mark, false, true);
		}

		/// <summary>
		/// Mirror of SeekPreviousMark: keeps the smallest start above the reference time, starting
		/// from a sentinel five years ahead.
		/// </summary>
		private void SeekNextMark(MarkTypes mark, bool pauseAfterLastMark, bool delayClickHanding)
		{
			DateTime posTime;
			ulong posms2000 = 0;
			//Quick hack: some controls will get 'double' jump because of the order
			//the change signals are fired. The workaround will avoid doubles
			//if a user clicks to the control's button very fast.
			if(delayClickHanding)
			{
				TimeSpan delta = DateTime.Now - lastSearch;
				if(delta.TotalSeconds > 2)
				{
					posTime = TimelineScale.Position;
				}
				else
				{
					posTime = lastValidTime;
				}
			}
			else
			{
				posTime = TimelineScale.Position;
			}
			posms2000 = Time.getms2000(posTime);
			lastSearch = DateTime.Now;

			DateTime butFirstLowTime = DateTime.Now.AddYears(5);
			ulong butFistLowTimems2000 = Time.getms2000(butFirstLowTime);
			ulong newTimems2000 = butFistLowTimems2000;

			for(int i = 0; i < tlItems.Count; i++)
			{
				TLItem tlItem = tlItems[i];
				for(int l = 0; l < tlItem.lines.Count; l++)
				{
					ILine line = tlItem.lines[l];
					for(int j = 0; j < line.Marks.Count; j++)
					{
						TLMark lineMark = line.Marks[j] as TLMark;
						if((lineMark.Type & mark) == lineMark.Type)
						{
							if(lineMark.StartUTCMsec2000Offset < butFistLowTimems2000 && lineMark.StartUTCMsec2000Offset > posms2000)
							{
								butFistLowTimems2000 = lineMark.StartUTCMsec2000Offset;
							}
						}
					}

					for(int k = 0; k < tlItems[i].lines[l].Tracks.Count; k++)
					{
						TLMarkCollection hopBuffer = (tlItems[i].lines[l].Tracks[k] as TLTrack).DatabaseReader.HopBuffer;
						for(int m = 0; m < hopBuffer.Count; m++)
						{
							TLMark bufferMark = hopBuffer[m] as TLMark;
							if((bufferMark.Type & mark) == bufferMark.Type && (bufferMark.Type & m_tlAppearanceProvider.TimelineSearchFilter) == bufferMark.Type)
							{
								if(bufferMark.StartUTCMsec2000Offset < butFistLowTimems2000 && bufferMark.StartUTCMsec2000Offset > posms2000)
								{
									butFistLowTimems2000 = bufferMark.StartUTCMsec2000Offset;
								}
							}
						}
					}
				}
			}

			// The sentinel unchanged means no later mark exists, and no seek happens.
			if(newTimems2000 != butFistLowTimems2000)
			{
				DateTime newPosTime = Time.getTime(butFistLowTimems2000);
				if((m_playbackSpeed >= 0 && posTime >= newPosTime) && pauseAfterLastMark)
				{
					return;
				}
				Seek(newPosTime);
				lastValidTime = newPosTime;
			}
		}

		/// <summary>
		/// Finished hop searches and changed mark data can change the spans, so the borders are
		/// reset and rebuilt on the next check.
		/// </summary>
		private void TLHopSearch_HopSearchFinished()
		{
			ResetHopValue();
        }

		private void TLLine_MarkDataChanged()
		{
			ResetHopValue();
			this.Invalidate();
		}

		/// <summary>
		/// Returns true, with posUtc possibly moved, when playback should seek. It returns false
		/// when no filter is set, when the position needs no jump, or when only the borders were
		/// built.
		/// </summary>
		private bool CheckHopMode(ref DateTime posUtc)
		{
			m_hopFilterWork = HopFilter;
			if((int)m_hopFilterWork == 0)
			{
				return false;
			}

			//if VideoRecording is the Filter type, we need special handling
			if(m_hopFilterWork == MarkTypes.NormalRecording)
			{
				DateTime nextRecordForward = default(DateTime);
				bool foundForward = false;
				foreach(TLItem item in tlItems)
				{
					foreach(TLLine line in item.lines)
					{
						foreach(TLTrack track in line.Tracks)
						{
							DateTime candidateTime = default(DateTime);
							TLMarkCollection recordings = track.DatabaseReader.MarksVideoRecordedPrecise;
							if(recordings.Count <= 0)
								continue;
							// The default candidate is 5 seconds after the first recording start.
							DateTime cmptime = recordings[0].TimeInterval.Start.UTC;
							candidateTime = cmptime.AddSeconds(5);

							foreach(TLMark recording in recordings)
							{
								if((recording.Type & MarkTypes.NormalRecording) != 0)
								{
									// A recording ending before the position moves the candidate
									// to its end; a recording containing the position ends the
									// check, since no jump is needed.
									if(recording.TimeInterval.End.UTC < posUtc)
									{
										candidateTime = recording.TimeInterval.End.UTC;
									}
									else if(recording.TimeInterval.Start.UTC < posUtc && posUtc < recording.TimeInterval.End.UTC)
									{
										return false;
									}
									else if(recording.TimeInterval.Start.UTC > posUtc)
									{
										// Going backwards, the first later recording stops the
										// scan and leaves the last earlier end as candidate; going
										// forwards, the candidate becomes that recording's start
										// plus 2 seconds.
										if(m_playbackSpeed < 0)
											break;
										cmptime = recording.TimeInterval.Start.UTC;
										candidateTime = cmptime.AddSeconds(2);
										break;
									}
								}
							}
							//the interim seek time may be in none record area so check witch recording start/end date is the nearest one
							if((posUtc -candidateTime).TotalSeconds < (posUtc -nextRecordForward).TotalSeconds)
							{
								nextRecordForward = candidateTime;
								foundForward = true;
							}
						}
					}
				}

				//finally jump to nearest mark position so we continue playback
				if(foundForward)
				{
					// Forward from 10:00:00 with recordings 09:00–09:30 and 10:05–10:20, the
					// candidate is 10:05:02, and the target becomes 10:05:01.
					posUtc = nextRecordForward.AddSeconds(-1);
				}

				return true;
			}

			ulong posms2000 = Time.getms2000(posUtc);
			// Jump borders are used only after they have been computed, which leaves the min and
			// max jump values different.
			if(m_minHopTimeJumpMs2000 != m_maxHopTimeJumpMs2000)
			{
				if(posms2000 < m_minHopTimeMs2000 || posms2000 > m_maxHopTimeMs2000)
				{
					// Playing forward past the span but before the next matching start jumps to
					// that start. For example, span 10:00–10:10 with next start 10:20 moves 10:11
					// to 10:20.
					if(m_playbackSpeed > 0
						&& posms2000 > m_maxHopTimeMs2000 && posms2000 < m_maxHopTimeJumpMs2000
						&& m_maxHopTimeJumpMs2000 != m_maxHopTimeJumpInitMs2000)
					{
						posUtc = m_maxHopTimeJump;
						return true;
					}
					else if(m_playbackSpeed < 0
						&& posms2000 > m_minHopTimeJumpMs2000 && posms2000 < m_maxHopTimeMs2000
						&& m_minHopTimeJumpMs2000 != m_minHopTimeJumpInitMs2000)
					{


						// Playing backwards below the span seeks to the previous matching end and
						// also sets the target to the lower jump border.
						SeekPreviousMarkEnd(m_hopFilterWork);
						posUtc = m_minHopTimeJump;
						return true;
					}
				}
			}

			//try to init hop data if not checked until now
			//--------------------------------------------------
			if(!m_hopDataChecked)
			{
				// Borders are built only once per reset, and only when the position lies outside
				// the current span.
				m_hopDataChecked = true;
				if(posUtc < m_minHopTime || posUtc > m_maxHopTime)
				{
					// Finds the span containing the position, then widens it until no mark extends
					// it; the last pass also sets the jump borders.
					if(InitHopBorders(posUtc))
					{
						while(ExpandHopBorders())
						{}
					}
					else
					{//if last search returned no hops, change actual position to next hop in playback direction
						// With no span at the position, playback moves to the next matching mark
						// in its direction; a paused position is left alone.
						if(m_playbackSpeed > 0)
						{
							SeekNextMark(m_hopFilterWork, true, false);
						}
						else if(m_playbackSpeed < 0)
						{
							SeekPreviousMarkEnd(m_hopFilterWork);
						}
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// Returns all borders to their "nothing known" sentinels and clears m_hopDataChecked, so
		/// the next CheckHopMode rebuilds them.
		/// </summary>
		private void ResetHopValue()
		{
			m_minHopTime = DateTime.Now.AddYears(5);
			m_maxHopTime = DateTime.Now.AddYears(-5);
			m_minHopTimeJump = DateTime.Now.AddYears(5);
			m_maxHopTimeJump = DateTime.Now.AddYears(-5);
			m_minHopTimeJumpInit = m_minHopTimeJump;
			m_maxHopTimeJumpInit = m_minHopTimeJump;
			m_minHopTimeMs2000 = Time.getms2000(m_minHopTime);
			m_maxHopTimeMs2000 = Time.getms2000(m_maxHopTime);
			m_minHopTimeJumpMs2000 = Time.getms2000(m_minHopTimeJump);
			m_maxHopTimeJumpMs2000 = Time.getms2000(m_maxHopTimeJump);
			m_minHopTimeJumpInitMs2000 = Time.getms2000(m_minHopTimeJumpInit);
			m_maxHopTimeJumpInitMs2000 = Time.getms2000(m_minHopTimeJumpInit);
			m_hopDataChecked = false;
		}

		/// <summary>
		/// Sets the hop span to the first matching mark containing posUtc, from line marks first
		/// and then from hop buffer marks, and returns false when none contains it.
		/// </summary>
		private bool InitHopBorders(DateTime posUtc)
		{
			m_minHopTime = posUtc.AddYears(5);
			m_maxHopTime = posUtc.AddYears(-5);
			m_minHopTimeJump = m_minHopTime;
			m_maxHopTimeJump = m_maxHopTime;
			m_minHopTimeJumpInit = m_minHopTimeJump;
			m_maxHopTimeJumpInit = m_minHopTimeJump;
			m_minHopTimeMs2000 = Time.getms2000(m_minHopTime);
			m_maxHopTimeMs2000 = Time.getms2000(m_maxHopTime);
			m_minHopTimeJumpMs2000 = Time.getms2000(m_minHopTimeJump);
			m_maxHopTimeJumpMs2000 = Time.getms2000(m_maxHopTimeJump);
			m_minHopTimeJumpInitMs2000 = Time.getms2000(m_minHopTimeJumpInit);
			m_maxHopTimeJumpInitMs2000 = Time.getms2000(m_minHopTimeJumpInit);
			ulong posms2000 = Time.getms2000(posUtc);

			bool foundHop = false;
			for(int i = 0; i < tlItems.Count; i++)
			{
				TLItem tlItem = tlItems[i];
				for(int l = 0; l < tlItem.lines.Count; l++)
				{
					ILine line = tlItem.lines[l];
					//Marks expandieren falls möglich
					IMarkCollection lineMarks = line.Marks;
					for(int j = 0; j < lineMarks.Count; j++)
					{
						TLMark lineMark = lineMarks[j] as TLMark;
						if((lineMark.Type & m_hopFilterWork) == lineMark.Type
							&& lineMark.StartUTCMsec2000Offset <= posms2000
							&& posms2000 <= lineMark.EndUTCMsec2000Offset)
						{
							m_minHopTimeMs2000 = lineMark.StartUTCMsec2000Offset;
							m_maxHopTimeMs2000 = lineMark.EndUTCMsec2000Offset;
							m_minHopTime = lineMark.TimeInterval.Start.UTC;
							m_maxHopTime = lineMark.TimeInterval.End.UTC;
							return true;
						}
					}

					//und jetzt alle Buffer MarkDbReader expandieren
					for(int k = 0; k < line.Tracks.Count; k++)
					{
						lineMarks = (line.Tracks[k] as TLTrack).DatabaseReader.HopBuffer;
						for(int m = 0; m < lineMarks.Count; m++)
						{
							TLMark lineMark = lineMarks[m] as TLMark;
							if((lineMark.Type & m_hopFilterWork) == lineMark.Type
								&& (lineMark.Type & m_tlAppearanceProvider.TimelineSearchFilter) == lineMark.Type
								&& lineMark.StartUTCMsec2000Offset <= posms2000
								&& posms2000 <= lineMark.EndUTCMsec2000Offset)
							{
								m_minHopTimeMs2000 = lineMark.StartUTCMsec2000Offset;
								m_maxHopTimeMs2000 = lineMark.EndUTCMsec2000Offset;
								m_minHopTime = lineMark.TimeInterval.Start.UTC;
								m_maxHopTime = lineMark.TimeInterval.End.UTC;
								return true;
							}
						}
					}
				}
			}

			return foundHop;
		}

		/// <summary>
		/// Widens the span with each matching mark that overlaps one of its borders and returns
		/// whether anything grew. With 10:00–10:05 and a mark 10:04–10:10, the span becomes
		/// 10:00–10:10; the next pass finds nothing and returns false.
		/// </summary>
		private bool ExpandHopBorders()
		{
			bool foundHop = false;
			for(int i = 0; i < tlItems.Count; i++)
			{
				TLItem tlItem = tlItems[i];
				for(int l = 0; l < tlItem.lines.Count; l++)
				{
					ILine line = tlItem.lines[l];
					//Marks expandieren falls möglich
					IMarkCollection lineMarks = line.Marks;
					for(int j = 0; j < lineMarks.Count; j++)
					{
						TLMark lineMark = lineMarks[j] as TLMark;
						if((lineMark.Type & m_hopFilterWork) == lineMark.Type)
						{
							if(lineMark.StartUTCMsec2000Offset < m_minHopTimeMs2000 && m_minHopTimeMs2000 <= lineMark.EndUTCMsec2000Offset)
							{
								m_minHopTimeMs2000 = lineMark.StartUTCMsec2000Offset;
								m_minHopTime = lineMark.TimeInterval.Start.UTC;
								foundHop = true;
							}

							if(lineMark.EndUTCMsec2000Offset > m_maxHopTimeMs2000 && lineMark.StartUTCMsec2000Offset <= m_maxHopTimeMs2000)
							{
								m_maxHopTimeMs2000 = lineMark.EndUTCMsec2000Offset;
								m_maxHopTime = lineMark.TimeInterval.End.UTC;
								foundHop = true;
							}
						}
					}

					//und jetzt alle Buffer MarkDbReader expandieren
					for(int k = 0; k < line.Tracks.Count; k++)
					{
						lineMarks = (line.Tracks[k] as TLTrack).DatabaseReader.HopBuffer;
						for(int m = 0; m < lineMarks.Count; m++)
						{
							TLMark lineMark = lineMarks[m] as TLMark;
							if((lineMark.Type & m_hopFilterWork) == lineMark.Type
								&& (lineMark.Type & m_tlAppearanceProvider.TimelineSearchFilter) == lineMark.Type)
							{
								if(lineMark.StartUTCMsec2000Offset < m_minHopTimeMs2000 && m_minHopTimeMs2000 <= lineMark.EndUTCMsec2000Offset)
								{
									m_minHopTimeMs2000 = lineMark.StartUTCMsec2000Offset;
									m_minHopTime = lineMark.TimeInterval.Start.UTC;
									foundHop = true;
								}

								if(lineMark.EndUTCMsec2000Offset > m_maxHopTimeMs2000 && lineMark.StartUTCMsec2000Offset <= m_maxHopTimeMs2000)
								{
									m_maxHopTimeMs2000 = lineMark.EndUTCMsec2000Offset;
									m_maxHopTime = lineMark.TimeInterval.End.UTC;
									foundHop = true;
								}
							}
						}
					}
				}
			}

			//nach jump borders suchen, das nochmal suchen auf dem kompletten Buffer liefert nichts neues
			//wegen der suche nach dem letzten event vor den Grenzen, gefunden oder nicht gefunden ist der Wert im letzen Fall aber gleich dem
			//eingangswert und wird als nicht gefunden gewertet
			if(!foundHop)
			{
				m_minHopTimeJump = m_minHopTime.AddYears(-5);
				m_minHopTimeJumpInit = m_minHopTimeJump;
				m_maxHopTimeJump = m_maxHopTime.AddYears(5);
				m_maxHopTimeJumpInit = m_maxHopTimeJump;
				m_minHopTimeJumpMs2000 = Time.getms2000(m_minHopTimeJump);
				m_maxHopTimeJumpMs2000 = Time.getms2000(m_maxHopTimeJump);
				m_minHopTimeJumpInitMs2000 = Time.getms2000(m_minHopTimeJumpInit);
				m_maxHopTimeJumpInitMs2000 = Time.getms2000(m_maxHopTimeJumpInit);

				for(int i = 0; i < tlItems.Count; i++)
				{
					TLItem tlItem = tlItems[i];
					for(int l = 0; l < tlItem.lines.Count; l++)
					{
						ILine line = tlItem.lines[l];
						//Marks expandieren falls möglich
						IMarkCollection lineMarks = line.Marks;
						for(int j = 0; j < lineMarks.Count; j++)
						{
							TLMark lineMark = lineMarks[j] as TLMark;
							if((lineMark.Type & m_hopFilterWork) == lineMark.Type)
							{
								if(lineMark.EndUTCMsec2000Offset < m_minHopTimeMs2000 && lineMark.EndUTCMsec2000Offset > m_minHopTimeJumpMs2000)
								{
									m_minHopTimeJumpMs2000 = lineMark.EndUTCMsec2000Offset;
									m_minHopTimeJump = lineMark.TimeInterval.End.UTC;
								}

								if(lineMark.StartUTCMsec2000Offset > m_maxHopTimeMs2000 && lineMark.StartUTCMsec2000Offset < m_maxHopTimeJumpMs2000)
								{
									m_maxHopTimeJumpMs2000 = lineMark.StartUTCMsec2000Offset;
									m_maxHopTimeJump = lineMark.TimeInterval.Start.UTC;
								}
							}

						}

						//und jetzt alle Buffer MarkDbReader expandieren
						for(int k = 0; k < line.Tracks.Count; k++)
						{
							lineMarks = (line.Tracks[k] as TLTrack).DatabaseReader.HopBuffer;
							for(int m = 0; m < lineMarks.Count; m++)
							{
								TLMark lineMark = lineMarks[m] as TLMark;
								if((lineMark.Type & m_hopFilterWork) == lineMark.Type
									&& (lineMark.Type & m_tlAppearanceProvider.TimelineSearchFilter) == lineMark.Type)
								{
									if(lineMark.EndUTCMsec2000Offset < m_minHopTimeMs2000 && lineMark.EndUTCMsec2000Offset > m_minHopTimeJumpMs2000)
									{
										m_minHopTimeJumpMs2000 = lineMark.EndUTCMsec2000Offset;
										m_minHopTimeJump = lineMark.TimeInterval.End.UTC;
									}

									if(lineMark.StartUTCMsec2000Offset > m_maxHopTimeMs2000 && lineMark.StartUTCMsec2000Offset < m_maxHopTimeJumpMs2000)
									{
										m_maxHopTimeJumpMs2000 = lineMark.StartUTCMsec2000Offset;
										m_maxHopTimeJump = lineMark.TimeInterval.Start.UTC;
									}
								}
							}
						}
					}
				}
			}

			return foundHop;
		}

		/// <summary>
		/// Updates the scale position. The first report after a seek raises SeekPerformed and skips
		/// the hop check; any other report may trigger a hop seek.
		/// </summary>
		private void PlaybackController_PlaybackTime(Time64 CurrentPlaybackTime)
		{
			DateTime cpt = CurrentPlaybackTime.UTC;
			TimelineScale.Position = cpt;

			//we sets the new time, so now it's time to test the playback position, so check if everything is on track with user interaction
			if(m_seeking)
			{
				m_seeking = false;
				if(SeekPerformed != null)
				{//jetzt send endtime
					SeekPerformed (CurrentPlaybackTime);
				}
			}
			else
			{
				if(CheckHopMode(ref cpt))
				{
					Seek(cpt);
				}
			}
		}

		private void PlaybackController_PlaybackSpeed (int Rate)
		{
			// A new speed or direction changes which way hops go, so the borders are reset.
			m_playbackSpeed = Rate;
			ResetHopValue();
		}
		#endregion

		private void scrollbar_ValueChanged(object sender, System.EventArgs e)
		{
			Invalidate();
		}

		/// <summary>
		/// A resize can leave space under the last row, so the scroll position is refitted.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged (e);
			FitTimeLineItems();
		}

		//scrollt den scrollbar nach oben sofern alle Zeilen sichtbar sind
		private void FitTimeLineItems()
		{
			if(scrollbar.Value > 0)
			{
				int i = scale.Height;
				int j;
				for(j = scrollbar.Value; j < tlItems.Count; j++)
				{
					tlItems[j].m_top = i;
					i = i + tlItems[j].m_height;
					if(i - tlItems[j].m_height > this.Height - TimelineScale.Height)
					{
						break;
					}
				}
				if(j == tlItems.Count && i < this.Height - TimelineScale.Height)
				{
					scrollbar.Value--;
					Invalidate();
					FitTimeLineItems();
				}
			}
		}

		#region Zeitslot markieren

		/// <summary>
		/// Gives each line the recording marks from its track hop buffers that overlap the ordered
		/// selection. A mark counts when its start or its end lies strictly inside, or when it
		/// spans the whole selection. An empty selection clears all slices.
		/// </summary>
		private void FillSelectedSlices()
		{
			if(SelectionEnd == SelectionStart)
			{
				ClearSelectedSlices();
				return;
			}
			DateTime start;
			DateTime end;
			if(SelectionEnd > SelectionStart)
			{
				start = SelectionStart;
				end = SelectionEnd;
			}
			else
			{
				start = SelectionEnd;
				end = SelectionStart;
			}
			for(int i = 0; i < tlItems.Count; i++)
			{
				for(int j = 0; j < tlItems[i].lines.Count; j++)
				{
					TLMarkCollection newMarks = new TLMarkCollection();
					for(int k = 0; k < tlItems[i].lines[j].Tracks.Count; k++)
					{
						TLMarkCollection f_mc = (tlItems[i].lines[j].Tracks[k] as TLTrack).DatabaseReader.HopBuffer;
						for(int l = 0; l < f_mc.Count; l++)
						{
							if((f_mc[l].Type & MarkTypes.NormalRecording) == MarkTypes.NormalRecording)
							{
								if((start < f_mc[l].TimeInterval.Start.UTC && f_mc[l].TimeInterval.Start.UTC < end)
									|| (start < f_mc[l].TimeInterval.End.UTC && f_mc[l].TimeInterval.End.UTC < end)
									|| (f_mc[l].TimeInterval.Start.UTC < start && f_mc[l].TimeInterval.End.UTC > end))
								{
									newMarks.Add(f_mc[l]);
								}
							}
						}
					}
					(tlItems[i].lines[j] as TLLine).SelectedSlices = newMarks;
				}
			}
		}
		/// <summary>
		/// Gives every line a new empty slice collection.
		/// </summary>
		private void ClearSelectedSlices()
		{
			for(int i = 0; i < tlItems.Count; i++)
			{
				for(int j = 0; j < tlItems[i].lines.Count; j++)
				{
					(tlItems[i].lines[j] as TLLine).SelectedSlices = new TLMarkCollection();
				}
			}
		}
		#endregion

		/// <summary>
		/// Wraps a UTC DateTime in a new Time64.
		/// </summary>
		public Time64 getTime64(DateTime timeUTC)
		{
			Time64 time = new Time64Class();
			time.UTC = timeUTC;
			return time;
		}

		/// <summary>
		/// Shifts the client area horizontally by -x pixels, following the scale's Scroll event.
		/// </summary>
		private void ScrollTo(int x)
		{
			RECT scrollArea = new RECT(ClientRectangle);

			Microsoft.Win32.Api.ScrollWindowEx(
				this.Handle,
				-x,
				0,
				scrollArea,
				scrollArea,
				ScrollableRegion.None,
				null,
				2);
		}

		private void scale_Scroll(int x)
		{
			ScrollTo(x);
		}

		/// <summary>
		/// Calls the base Panel OnMouseUp, so a release over the scale raises this panel's MouseUp
		/// event without running its own selection logic.
		/// </summary>
		private void scale_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseUp(e);
		}

		#endregion Methods

		/// <summary>
		/// Receives the playback time reported right after a seek.
		/// </summary>
		public delegate void SeekPerformedEvent(Time64 Seek);
		public delegate void SelectionChangedEvent(DateTime startTimeUTC, DateTime endTimeUTC);
		public delegate void StepPerformedEvent();

		/// <summary>
		/// Bounds are ordered earlier-first, except for the deselection notice, which passes the
		/// equal bounds as they stand.
		/// </summary>
		public event SelectionChangedEvent SelectionChanged;
		public event SeekPerformedEvent SeekPerformed;
		public event StepPerformedEvent StepPerformed;
		public event StepPerformedEvent SteppingStarted;
	}
}
