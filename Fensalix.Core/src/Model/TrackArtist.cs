using System.Data.Linq.Mapping;

namespace Fensalix.Core.Model
{
	/// <summary>
	/// The track's artist is stored on the track too, so the artist queries need no join.
	/// </summary>
	public partial class Track
	{
		private int _ArtistId;

		[Column(Storage = "_ArtistId", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
		public int ArtistId
		{
			get
			{
				return this._ArtistId;
			}
			set
			{
				if (this._ArtistId != value)
				{
					this.SendPropertyChanging();
					this._ArtistId = value;
					this.SendPropertyChanged("ArtistId");
				}
			}
		}
	}
}
