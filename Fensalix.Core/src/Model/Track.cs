/*
 * Maps one row of the local database's Tracks table for LINQ to SQL, with indexes on name, sort
 * word, album and genre. Each column setter skips unchanged values. It raises PropertyChanging
 * before the write and PropertyChanged after it, so the DataContext can track changes, and it
 * calls optional partial hooks. The Album and Genre associations keep both ends in step. Setting
 * either one moves the track between the parents' Tracks collections and copies the parent's Id
 * into the foreign-key field.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.CompilerServices;
using Microsoft.Phone.Data.Linq.Mapping;

namespace Fensalix.Core.Model
{
	[Table(Name = "Tracks")]
	[Index(Columns = "TrackName ASC", Name = "IDX_TrackName")]
	[Index(Columns = "TrackSortWord ASC", Name = "IDX_TrackSortWord")]
	[Index(Columns = "AlbumId ASC", Name = "IDX_AlbumId")]
	[Index(Columns = "GenreId ASC", Name = "IDX_GenreId")]
	public partial class Track : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared by every PropertyChanging event. The empty name signals that some property is
		/// changing without saying which.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private Guid _Id;

		private int _AlbumId;

		private int _GenreId;

		private string _TrackName;

		private int _TrackNumber;

		private long _DurationMilliseconds;

		private long _EstimatedSize;

		private string _TrackSortWord;

		private Binary _VersionColumn;

		private EntityRef<Album> _Album;

		private EntityRef<Genre> _Genre;

		/// <summary>
		/// UpdateCheck.Never on every column leaves conflict detection to VersionColumn alone.
		/// </summary>
		[Column(Storage = "_Id", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
		public Guid Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				if (this._Id != value)
				{
					this.OnIdChanging(value);
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
					this.OnIdChanged();
				}
			}
		}

		[Column(Storage = "_AlbumId", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
		public int AlbumId
		{
			get
			{
				return this._AlbumId;
			}
			set
			{
				if (this._AlbumId != value)
				{
					// Once an Album entity is loaded or assigned, the key must change through the
					// Album property instead; writing the raw id here throws.
					if (this._Album.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnAlbumIdChanging(value);
					this.SendPropertyChanging();
					this._AlbumId = value;
					this.SendPropertyChanged("AlbumId");
					this.OnAlbumIdChanged();
				}
			}
		}

		[Column(Storage = "_GenreId", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
		public int GenreId
		{
			get
			{
				return this._GenreId;
			}
			set
			{
				if (this._GenreId != value)
				{
					// Same rule as AlbumId: with a Genre attached, change the key by setting
					// Genre.
					if (this._Genre.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnGenreIdChanging(value);
					this.SendPropertyChanging();
					this._GenreId = value;
					this.SendPropertyChanged("GenreId");
					this.OnGenreIdChanged();
				}
			}
		}

		[Column(Storage = "_TrackName", DbType = "NVarChar(200) NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public string TrackName
		{
			get
			{
				return this._TrackName;
			}
			set
			{
				if (this._TrackName != value)
				{
					this.OnTrackNameChanging(value);
					this.SendPropertyChanging();
					this._TrackName = value;
					this.SendPropertyChanged("TrackName");
					this.OnTrackNameChanged();
				}
			}
		}

		[Column(Storage = "_TrackNumber", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
		public int TrackNumber
		{
			get
			{
				return this._TrackNumber;
			}
			set
			{
				if (this._TrackNumber != value)
				{
					this.OnTrackNumberChanging(value);
					this.SendPropertyChanging();
					this._TrackNumber = value;
					this.SendPropertyChanged("TrackNumber");
					this.OnTrackNumberChanged();
				}
			}
		}

		[Column(Storage = "_DurationMilliseconds", DbType = "BigInt NOT NULL", UpdateCheck = UpdateCheck.Never)]
		public long DurationMilliseconds
		{
			get
			{
				return this._DurationMilliseconds;
			}
			set
			{
				if (this._DurationMilliseconds != value)
				{
					this.OnDurationMillisecondsChanging(value);
					this.SendPropertyChanging();
					this._DurationMilliseconds = value;
					this.SendPropertyChanged("DurationMilliseconds");
					this.OnDurationMillisecondsChanged();
				}
			}
		}

		[Column(Storage = "_EstimatedSize", DbType = "BigInt NOT NULL", UpdateCheck = UpdateCheck.Never)]
		public long EstimatedSize
		{
			get
			{
				return this._EstimatedSize;
			}
			set
			{
				if (this._EstimatedSize != value)
				{
					this.OnEstimatedSizeChanging(value);
					this.SendPropertyChanging();
					this._EstimatedSize = value;
					this.SendPropertyChanged("EstimatedSize");
					this.OnEstimatedSizeChanged();
				}
			}
		}

		[Column(Storage = "_TrackSortWord", DbType = "NVarChar(200) NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public string TrackSortWord
		{
			get
			{
				return this._TrackSortWord;
			}
			set
			{
				if (this._TrackSortWord != value)
				{
					this.OnTrackSortWordChanging(value);
					this.SendPropertyChanging();
					this._TrackSortWord = value;
					this.SendPropertyChanged("TrackSortWord");
					this.OnTrackSortWordChanged();
				}
			}
		}

		/// <summary>
		/// A rowversion the database sets on each insert and update. AutoSync.Always reads it back
		/// after every submit. IsVersion makes an update or delete raise a change conflict when the
		/// stored row has changed since it was read.
		/// </summary>
		[Column(Storage = "_VersionColumn", AutoSync = AutoSync.Always, DbType = "rowversion", CanBeNull = true, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
		public Binary VersionColumn
		{
			get
			{
				return this._VersionColumn;
			}
			set
			{
				if (this._VersionColumn != value)
				{
					this.SendPropertyChanging();
					this._VersionColumn = value;
					this.SendPropertyChanged("VersionColumn");
				}
			}
		}

		[Association(Name = "Tracks_Albums", Storage = "_Album", ThisKey = "AlbumId", OtherKey = "Id", IsForeignKey = true)]
		public Album Album
		{
			get
			{
				return this._Album.Entity;
			}
			set
			{
				Album previousValue = this._Album.Entity;
				// The second test lets an assignment of null still run on a reference that was
				// never loaded. That resets the key and marks the reference as assigned.
				if (previousValue != value || !this._Album.HasLoadedOrAssignedValue)
				{
					this.SendPropertyChanging();
					if (previousValue != null)
					{
						// The reference is cleared before Remove. Any call back into this setter
						// with null during the removal therefore finds nothing to change and
						// returns.
						this._Album.Entity = null;
						previousValue.Tracks.Remove(this);
					}
					this._Album.Entity = value;
					if (value != null)
					{
						value.Tracks.Add(this);
						// Writes the field directly, because the AlbumId setter would throw now
						// that the reference holds a value. For example, assigning an Album with
						// Id 7 leaves AlbumId at 7 without raising an AlbumId change.
						this._AlbumId = value.Id;
					}
					else
					{
						// Detaching sets the key to 0 rather than null, since the column is a
						// non-nullable int.
						_AlbumId = default(int);
					}
					this.SendPropertyChanged("Album");
				}
			}
		}

		[Association(Name = "Tracks_Genres", Storage = "_Genre", ThisKey = "GenreId", OtherKey = "Id", IsForeignKey = true)]
		public Genre Genre
		{
			get
			{
				return this._Genre.Entity;
			}
			set
			{
				Genre previousValue = this._Genre.Entity;
				// Mirrors the Album setter: it moves the track between genres' Tracks collections
				// and copies the new genre's Id into the key field.
				if (previousValue != value || !this._Genre.HasLoadedOrAssignedValue)
				{
					this.SendPropertyChanging();
					if (previousValue != null)
					{
						this._Genre.Entity = null;
						previousValue.Tracks.Remove(this);
					}
					this._Genre.Entity = value;
					if (value != null)
					{
						value.Tracks.Add(this);
						this._GenreId = value.Id;
					}
					else
					{
						_GenreId = default(int);
					}
					this.SendPropertyChanged("Genre");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		public Track()
		{
			// Both references start unloaded, so HasLoadedOrAssignedValue is false. Until a parent
			// is set or loaded, the AlbumId and GenreId setters may be used directly.
			this._Album = default(EntityRef<Album>);
			this._Genre = default(EntityRef<Genre>);
			this.OnCreated();
		}

		#region Partial methods

		/// <summary>
		/// Calls to any hook without an implementation in another part of the class are dropped
		/// from the build. Changing hooks receive the new value before the field is written, and
		/// Changed hooks run after the notification.
		/// </summary>
		partial void OnCreated();

		partial void OnIdChanging(Guid value);

		partial void OnIdChanged();

		partial void OnAlbumIdChanging(int value);

		partial void OnAlbumIdChanged();

		partial void OnGenreIdChanging(int value);

		partial void OnGenreIdChanged();

		partial void OnTrackNameChanging(string value);

		partial void OnTrackNameChanged();

		partial void OnTrackNumberChanging(int value);

		partial void OnTrackNumberChanged();

		partial void OnDurationMillisecondsChanging(long value);

		partial void OnDurationMillisecondsChanged();

		partial void OnEstimatedSizeChanging(long value);

		partial void OnEstimatedSizeChanged();

		partial void OnTrackSortWordChanging(string value);

		partial void OnTrackSortWordChanged();

		#endregion


		protected virtual void SendPropertyChanging()
		{
			// Copying the delegate to a local first means a handler unsubscribing between the null
			// test and the call cannot cause a null invocation.
			PropertyChangingEventHandler propertyChanging = PropertyChanging;
			if (propertyChanging != null)
			{
				propertyChanging(this, emptyChangingEventArgs);
			}
		}

		protected virtual void SendPropertyChanged(String propertyName)
		{
			PropertyChangedEventHandler propertyChanged = PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
