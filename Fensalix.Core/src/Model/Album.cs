/*
 * Maps one row of the Albums table to an object for LINQ to SQL, with secondary indexes on sort
 * word, title and artist key. Every column setter raises a changing notification before writing
 * its field and a changed notification after, so a DataContext watching these events can record
 * original values before any edit. The Artist reference and the Tracks collection are kept
 * consistent from both ends: assigning an artist updates the foreign key and that artist's album
 * list, and adding or removing a track sets or clears the track's Album.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Microsoft.Phone.Data.Linq.Mapping;

namespace Fensalix.Core.Model
{
  [Table(Name = "Albums")]
  [Index(Name = "IDX_AlbumSortWord", Columns = "AlbumSortWord ASC", IsUnique = false)]
  [Index(Name = "IDX_AlbumTitle", Columns = "AlbumTitle ASC", IsUnique = false)]
  [Index(Name = "IDX_ArtistId", Columns = "ArtistId ASC", IsUnique = false)]
  public class Album : INotifyPropertyChanging, INotifyPropertyChanged
  {

    // Define ID: private field, public property, and database column.
    private int _Id;

    /// <summary>
    /// The database assigns this identity value, and OnInsert reads it back into the object after
    /// the row is inserted.
    /// </summary>
    [Column(Storage = "_Id", IsPrimaryKey = true, IsDbGenerated = true, DbType = "Int NOT NULL IDENTITY", AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
    public int Id
    {
      get
      {
        return _Id;
      }
      set
      {
        // Notifications fire only when the value really differs, so assigning the same id leaves
        // the entity unmarked.
        if (_Id != value)
        {
          this.SendPropertyChanging();
          _Id = value;
          this.SendPropertyChanged("Id");
        }
      }
    }

    // Define ArtistId: private field, public property, and column.
    private int _ArtistId;

    [Column(Storage = "_ArtistId", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
    public int ArtistId
    {
      get
      {
        return _ArtistId;
      }
      set
      {
        if (_ArtistId != value)
        {
          // Once an Artist has been loaded or assigned, the key may only change through the Artist
          // property; otherwise the key and the referenced artist could disagree.
          if (this._Artist.HasLoadedOrAssignedValue)
          {
            throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
          }
          this.SendPropertyChanging();
          _ArtistId = value;
          this.SendPropertyChanged("ArtistId");
        }
      }
    }

    // Define AlbumTitle: private field, public property, and database column.
    private string _AlbumTitle;

    [Column(Storage = "_AlbumTitle", DbType = "NVarChar(160) NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public string AlbumTitle
    {
      get
      {
        return _AlbumTitle;
      }
      set
      {
        if (_AlbumTitle != value)
        {
          this.SendPropertyChanging();
          _AlbumTitle = value;
          this.SendPropertyChanged("AlbumTitle");
        }
      }
    }

    // Define AlbumYear: private field, public property, and database column.
    private int _AlbumYear;

    [Column(Storage = "_AlbumYear", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
    public int AlbumYear
    {
      get
      {
        return _AlbumYear;
      }
      set
      {
        if (_AlbumYear != value)
        {
          this.SendPropertyChanging();
          _AlbumYear = value;
          this.SendPropertyChanged("AlbumYear");
        }
      }
    }

    // Define AlbumArtUrl: private field, public property, and database column.
    private string _AlbumArtUrl;

    [Column(Storage = "_AlbumArtUrl", DbType = "NVarChar(160)", UpdateCheck = UpdateCheck.Never)]
    public string AlbumArtUrl
    {
      get
      {
        return _AlbumArtUrl;
      }
      set
      {
        if (_AlbumArtUrl != value)
        {
          this.SendPropertyChanging();
          _AlbumArtUrl = value;
          this.SendPropertyChanged("AlbumArtUrl");
        }
      }
    }

    // Define AlbumSortWord: private field, public property, and database column.
    private string _AlbumSortWord;

    [Column(Storage = "_AlbumSortWord", DbType = "NVarChar(160) NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public string AlbumSortWord
    {
      get
      {
        return _AlbumSortWord;
      }
      set
      {
        if (_AlbumSortWord != value)
        {
          this.SendPropertyChanging();
          _AlbumSortWord = value;
          this.SendPropertyChanged("AlbumSortWord");
        }
      }
    }

    // Define VersionColumn: private field, public property, and database column.
    private System.Data.Linq.Binary _VersionColumn;

    /// <summary>
    /// The rowversion column is the concurrency token, which is why every other column uses
    /// UpdateCheck.Never; AutoSync.Always refreshes it after both inserts and updates.
    /// </summary>
    [Column(Storage = "_VersionColumn", IsVersion = true, IsDbGenerated = true, AutoSync = AutoSync.Always, CanBeNull = true, UpdateCheck = UpdateCheck.Never, DbType = "rowversion")]
    public System.Data.Linq.Binary VersionColumn
    {
      get
      {
        return _VersionColumn;
      }
      set
      {
        if (_VersionColumn != value)
        {
          this.SendPropertyChanging();
          _VersionColumn = value;
          this.SendPropertyChanged("VersionColumn");
        }
      }
    }

    // Define the entity reference for the single side of the Artist-Album relationship.
    private EntityRef<Artist> _Artist;

    public Album()
    {
      this._Artist = default(EntityRef<Artist>);

      // The two callbacks run whenever the set gains or loses a track, keeping each track's back
      // reference in step with this collection.
      this._Tracks = new EntitySet<Track>(new Action<Track>(this.attach_Tracks),
        new Action<Track>(this.detach_Tracks));

    }
    [Association(Name = "Albums_Artists", Storage = "_Artist", ThisKey = "ArtistId", OtherKey = "Id", IsForeignKey = true)]
    public Artist Artist
    {
      get
      {
        return this._Artist.Entity;
      }
      set
      {
        Artist previousValue = this._Artist.Entity;
        // The second test lets the first assignment run even when the value equals the unloaded
        // default, such as null, so the reference becomes marked as assigned.
        if (((previousValue != value)
          || (this._Artist.HasLoadedOrAssignedValue == false)))
        {
          this.SendPropertyChanging();
          // Example: moving from artist Id 3 to artist Id 7 clears the reference, removes this
          // album from artist 3's Albums, then adds it to artist 7's Albums and sets the key to 7.
          if ((previousValue != null))
          {
            this._Artist.Entity = null;
            previousValue.Albums.Remove(this);
          }
          this._Artist.Entity = value;
          if ((value != null))
          {
            value.Albums.Add(this);
            // The field is written directly because the ArtistId setter would throw now that the
            // reference holds a value.
            this._ArtistId = value.Id;
          }
          else
          {
            // With no artist the key falls back to 0.
            this._ArtistId = default(int);
          }
          this.SendPropertyChanged("Artist");
        }
      }
    }

    // Define the entity set for the collection side of the Album-Track relationship.
    private EntitySet<Track> _Tracks;

    [Association(Name = "Tracks_Albums", Storage = "_Tracks", ThisKey = "Id", OtherKey = "AlbumId", DeleteRule = "NO ACTION")]
    public EntitySet<Track> Tracks
    {
      get
      {
        return this._Tracks;
      }
      set
      {
        // Assign replaces the contents with the given sequence, so the attach and detach callbacks
        // run for the tracks involved.
        this._Tracks.Assign(value);
      }
    }
    // Implement INotifyPropertyChanging interface
    public event PropertyChangingEventHandler PropertyChanging;

    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void SendPropertyChanging()
    {
      if ((this.PropertyChanging != null))
      {
        // A single shared args object with an empty property name is reused for every changing
        // notification, so no allocation is needed per edit.
        this.PropertyChanging(this, emptyChangingEventArgs);
      }
    }

    // Implement INotifyPropertyChanged interface
    protected virtual void SendPropertyChanged(String propertyName)
    {
      if ((this.PropertyChanged != null))
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    // Attach and detach handlers for the Album-Track association
    private void attach_Tracks(Track entity)
    {
      // Raising the changing event first tells the tracker this album is about to change before
      // the track is linked to it.
      this.SendPropertyChanging();
      entity.Album = this;
    }

    private void detach_Tracks(Track entity)
    {
      this.SendPropertyChanging();
      // Clearing the track's Album undoes the link made in attach_Tracks when the track leaves
      // this set.
      entity.Album = null;
    }
    /// <summary>
    /// Static, so it is created once and shared by all Album instances.
    /// </summary>
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
  }
}
