/*
 * Holds the data for each photo in a file list: name, link, format, size, resolution and pixel
 * size, file times, EXIF text fields, and edit settings such as selection, enhance value and
 * rotation angle. PhotoFileListItem keeps each value in a private field. Most of its setters then
 * raise PropertyChanged with the property's name, so a bound view refreshes just that value.
 * PhotoFileList is an ObservableCollection of these items, which reports adds and removes. Edits
 * to a single item reach listeners only through that item's own event.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System;

namespace PhotoFileListData
{

	#region PhotoFileListItem Implementation
	public class PhotoFileListItem : INotifyPropertyChanged
	{
		#region Result list member variables
		/// <summary>
		/// All fields start as null, 0 or false; the three DateTime fields hold DateTime's default
		/// (MinValue) until set, since the constructor loads nothing.
		/// </summary>
		private string		filename			= null;
		private string		filelink			= null;
		private string		fileformat			= null;
		private long		fileSizeInBytes		= 0;
		/// <summary>
		/// sfilesize is the display text behind FileSize and is kept apart from fileSizeInBytes;
		/// setting one never updates the other.
		/// </summary>
		private string		sfilesize			= null;
		/// <summary>
		/// fileresolution is likewise separate text; the nWidth and nHeight setters do not rewrite
		/// it.
		/// </summary>
		private string		fileresolution		= null;
		private int			iwidth				= 0;
		private int			iheight				= 0;
		private	bool		isselected			= false;
		private bool		isconverted			= false;
		private DateTime	creationtime;
		private DateTime	writetime;
		private DateTime	accesstime;
		
		private string		fileDatePhotoMade	= null;
		private string		fileDateLastChanged	= null;
		private string		fileSoftware		= null;
		private string		fileCamera			= null;
		private string		fileGpsLatitude		= null;
		private string		fileGpsLongitude	= null;
		/// <summary>
		/// Backs ExifLoaded; its setter raises no change event, so it records whether the EXIF
		/// strings above were filled rather than driving the display.
		/// </summary>
		private bool		bExifInfoLoaded		= false;

		private bool		issingleselect		= false;
		private int			singleenhancevalue	= 0;
		private bool		autocolorsingle		= false;
		private int			angle				= 0;
		#endregion 

		#region Constructor
		public PhotoFileListItem()            
		{
		}
		#endregion

		#region ToString()
			/// <summary>
			/// Gives the file name, so a list that shows items by ToString shows names; FileName
			/// must be set first, because a null name makes filename.ToString() throw.
			/// </summary>
			public override string ToString()
		{
			return filename.ToString();
		}
		#endregion

		#region Properties
		public string FileName
		{
			
			get { return filename;				}
			// The string passed to OnPropertyChanged must match the property name exactly, or
			// bindings on that property will not refresh.
			set	{ filename = value; OnPropertyChanged("FileName");		}
			
		}

		public string FileLink
		{
			
			get { return filelink;			}
			set	{ filelink = value; OnPropertyChanged("FileLink");			}
		}
					
		public string FileFormat
		{
			get { return fileformat;				}
			set { fileformat = value; OnPropertyChanged("FileFormat");		}
		}

		public string FileSize
		{
			get { return sfilesize;		}
			set	{ sfilesize = value; OnPropertyChanged("FileSize");			}
		}


		public long FileSizeInBytes
		{
			get { return fileSizeInBytes; }
			set { fileSizeInBytes = value; OnPropertyChanged("FileSizeInBytes");			}
		}


		// file resolution
		public string FileResolution
		{
			get { return fileresolution;		}
			set { fileresolution = value; OnPropertyChanged("FileResolution");		}
		}

		// width of the bitmap
		public int nWidth
		{
			get	{ return iwidth; }
			set { iwidth = value; OnPropertyChanged("nWidth"); }
		}

		// height of the bitmap
		public int nHeight
		{
			get { return iheight; }
			set { iheight = value; OnPropertyChanged("nHeight"); }
		}


		//
		//EXIF Tags
		public string FileCaptureDate
		{
			get { return fileDatePhotoMade; }
			set { fileDatePhotoMade = value; OnPropertyChanged("FileCaptureDate");}
		}

		public string FileDateLastChanged
		{
			get { return fileDateLastChanged; }
			set { fileDateLastChanged = value; OnPropertyChanged("FileDateLastChanged");}
		}

		public string FileSoftware
		{
			get { return fileSoftware; }
			set { fileSoftware = value; OnPropertyChanged("FileSoftware");}
		}

		public string FileCamera
		{
			get { return fileCamera; }
			set { fileCamera = value; OnPropertyChanged("FileCamera");}
		}

		public string FileGpsLatitude
		{
			get { return fileGpsLatitude; }
			set { fileGpsLatitude = value; OnPropertyChanged("FileGpsLatitude");}
		}

		public string FileGpsLongitude
		{
			get { return fileGpsLongitude; }
			set { fileGpsLongitude = value; OnPropertyChanged("FileGpsLongitude");}
		}
		public bool ExifLoaded
		{
			get { return bExifInfoLoaded; }
			// Unlike most setters here, this one raises no PropertyChanged, so a view bound to
			// ExifLoaded will not see the change.
			set { bExifInfoLoaded = value;}

		}


		public bool IsSelected
		{
			get { return isselected; }
			set { isselected = value; OnPropertyChanged("IsSelected");}
		}

		public bool IsConverted
		{
			get { return isconverted; }
			// IsConverted, IsSingleSelect and AutoColorSingle also set silently; among the
			// selection and edit settings only IsSelected, SingleEnhanceValue and Angle notify.
			set { isconverted= value; }
		}

		public bool IsSingleSelect
		{
			get { return issingleselect; }
			set { issingleselect= value; }
		}

		public int SingleEnhanceValue
		{
			get { return singleenhancevalue; }
			set { singleenhancevalue= value; OnPropertyChanged("SingleEnhanceValue"); }
		}
	
		public bool AutoColorSingle
		{
			get { return autocolorsingle; }
			set { autocolorsingle= value; }
		}
			
		public int Angle
		{
			get { return angle; }
			// The angle is stored as given with no range kept, so any int, negative or above 360,
			// is accepted.
			set { angle= value; OnPropertyChanged("Angle"); }
		}

		public DateTime CreateTime
		{
			get { return creationtime; }
			set { creationtime= value; OnPropertyChanged("CreateTime"); }
		}

		public DateTime WriteTime
		{
			get { return writetime; }
			set { writetime= value; OnPropertyChanged("WriteTime"); }
		}
		
		public DateTime AccessTime
		{
			get { return accesstime; }
			set { accesstime= value; OnPropertyChanged("AccessTime"); }
		}

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion
		#region OnPropertyChanged
		/// <summary>
		/// Raises the event only when at least one handler is attached; with no subscribers the
		/// call does nothing.
		/// </summary>
		protected void OnPropertyChanged(String info)
		{
			if(PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}
		
		#endregion
		#endregion
	}
	#endregion PhotoFileListItem Implementation

	#region PhotoFileList Implementation
	/// <summary>
	/// Adds no members; it is a named collection type of PhotoFileListItem whose CollectionChanged
	/// fires on add, remove, move and replace.
	/// </summary>
	public class PhotoFileList : ObservableCollection<PhotoFileListItem>
	{
		public PhotoFileList() : base()
		{
		}
	}
	#endregion
}
