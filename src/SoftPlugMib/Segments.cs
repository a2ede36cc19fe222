using System;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace SoftPlugMib
{

	/// <summary>
	/// Class for manipulating the segments
	/// </summary>
	public class Segment : IComparable
	{
		/// <summary>
		/// Segments are keyed by this name in SoftPlug.Segments, so it must stay unique and is
		/// changed only through SegName.
		/// </summary>
		private string name;
		private HomePlugKey NEK;
		private bool config;
		private SegmentType type;
        /// <summary>
        /// Designs unvalid values of changeable segment name
        /// </summary>
		public static string /*@null@*/ SegDefaultName14M85M = null;
        /// <summary>
        /// Designs unvalid values of changeable segment name
        /// </summary>
		public static string /*@null@*/ SegDefaultName200M = null;
        /// <summary>
        /// Designs unvalid values of changeable segment name
        /// </summary>
		public static string /*@null@*/ SegDefaultNamePublic = null;
        /// <summary>
        /// Designs unvalid values of changeable segment name
        /// </summary>
		public static string /*@null@*/ SegDefaultNameSecured = null;

		/// <summary>
		/// Shared by nomParDefaut and getNewSecuredName, so plain and secured names draw from one
		/// counter per technology. The counters never go back down except in RazConfig.
		/// </summary>
		private static int seg14M85MIndex = 1;
		private static int seg200MIndex = 1;

        /// <summary>
        /// Segment constructor with explicit Hexadecimal NEK
        /// </summary>
		public Segment(/*@null@*/string _segName, SegmentType _segType, string _segNEK)
		{
            // Used to derive the key. A 14M85M segment hashes it to an 8-byte NEK; any other type
            // hashes it to a 16-byte AV NMK.
            Debug.WriteLine("new Segment name=" + (_segName==null?"null":_segName) + " type=" + _segType + " segNEK=" + _segNEK);

			if (_segNEK == null) { 
				throw new ArgumentNullException("_segNEK"); 
			}

			HomePlugKey key = new HomePlugKey(_segNEK, 
				(_segType == SegmentType.HomePlug14M85M)? HomePlugKeyType.HomePlug14M85M_NEK : HomePlugKeyType.HomePlugAV_NMK);
            Debug.WriteLine("   ....NEK=" + key);


			// The duplicate-key check comes before naming, so a default key already in use fails
			// here instead of getting a numbered name.
			if (/*@null@*/SoftPlug.Segments.GetSegmentByNEK(key) != null) { 
				throw new ArgumentException("Duplicate NEK : " + key);
			}
			// A null name is replaced by a generated one; an explicit name must still be unique.
			if (_segName == null) {
				_segName = this.nomParDefaut(key);
			}
			if (/*@null@*/SoftPlug.Segments.GetSegmentByName(_segName) != null) { 
				throw new ArgumentException("Duplicate name : " + _segName);
			}
			this.name = _segName;
			this.NEK = key;
			this.config = false;
			this.type = _segType;
            // Flags the segment tree as changed so views can refresh.
            SoftPlug.TreeModif.Segments = true;
			SelroNor.SoftPlugLogger.Info("New Segment: " + this);
		}

        /// <summary>
        /// Segment constructor with explicit byte[16] NEK
        /// </summary>
		public Segment(/*@null@*/string _segName, SegmentType _segType, byte[] _segNEKx)
		{
			// Raw key bytes. HomePlugKey rejects a length other than 8 (14M85M) or 16 (other
			// types).
			if (_segNEKx == null) { 
				throw new ArgumentNullException("_segNEKx"); 
			}
			HomePlugKey key = new HomePlugKey(_segNEKx,
				(_segType == SegmentType.HomePlug14M85M)? HomePlugKeyType.HomePlug14M85M_NEK : HomePlugKeyType.HomePlugAV_NMK);

			if (/*@null@*/SoftPlug.Segments.GetSegmentByNEK(key) != null) { 
				throw new ArgumentException("Duplicate NEK : " + key);
			}

			if (_segName == null) {
				_segName = this.nomParDefaut(key);
			}
			if (/*@null@*/SoftPlug.Segments.GetSegmentByName(_segName) != null) { 
				throw new ArgumentException("Duplicate name : " + _segName);
			}
			this.name = _segName;
			this.NEK = key;
			this.config = false;
			this.type = _segType;
            SoftPlug.TreeModif.Segments = true;
			SelroNor.SoftPlugLogger.Info("New Segment: " + this);
		}

        /// <summary>
        /// Segment constructor with explicit HomePlugKey NEK
        /// </summary>
        public Segment(/*@null@*/string _segName, SegmentType _segType, HomePlugKey /*@null@*/ _segNEK)
        {
            if (_segNEK == null)
            {
                throw new ArgumentNullException("_segNEK");
            }
            // Only the two known segment types are checked against the key type; other types pass
            // unchecked.
            if ((_segType == SegmentType.HomePlugAV && _segNEK.KeyType != HomePlugKeyType.HomePlugAV_NMK) ||
                (_segType == SegmentType.HomePlug14M85M && _segNEK.KeyType != HomePlugKeyType.HomePlug14M85M_NEK))
            {
                throw new ArgumentException("Incompatible : segType=" + _segType + " segNEKType=" + _segNEK.KeyType);
            }

            if (/*@null@*/SoftPlug.Segments.GetSegmentByNEK(_segNEK) != null)
            {
                throw new ArgumentException("Duplicate NEK : " + _segNEK);
            }

            if (_segName == null)
            {
                _segName = this.nomParDefaut(_segNEK);
            }
            if (/*@null@*/SoftPlug.Segments.GetSegmentByName(_segName) != null)
            {
                throw new ArgumentException("Duplicate name : " + _segName);
            }
            this.name = _segName;
            this.NEK = _segNEK;
            this.config = false;
            this.type = _segType;
            SoftPlug.TreeModif.Segments = true;
            SelroNor.SoftPlugLogger.Info("New Segment: " + this);
        }


		/// <summary>
		/// Gives the public name of the segment
		/// </summary>
		/// <value>name of segment</value>
		public string SegName {
			get { 
				return this.name; 
			}
			set {
				// Because the collection key is the name, the segment is removed and re-added
				// around the change, once the new name is known to be free. Renaming also marks
				// the segment as configured.
				if (! (this.name.Equals(value))) {
					if (SoftPlug.Segments.GetSegmentByName(value) != null) {
						throw new ArgumentException("Duplicate name : " + value);
					}
					// remove the old name of cache
					SoftPlug.Segments.Remove(this);
					// set the new name
					this.config = true;
					this.name = value;
					//reinsert the segment in the cache
					SoftPlug.Segments.Add(this);
				}
			}
		}

        /// <summary>
        /// return the type of segment 14M85M, AV or unknown.
        /// </summary>
		public SegmentType SegType
		{
			get { 
				return this.type; 
			}
		}

        /// <summary>
        /// Writable Value :  Network Encryption Key ! a lot of importance.
        /// </summary>
		public /*@null@*/ HomePlugKey SegNEK {
			get {
				return this.NEK;
			}
			set {
				// A null value is ignored. An accepted new key marks the segment as configured.
				if ((value != null) && ((this.NEK == null) || (SelroNor.SoftPlugComp.CompareBytes(this.NEK.Keyx, value.Keyx) == false)) ) {
					this.config = true;
					this.NEK = value;
				}
			}
		}

		/// <summary>
		/// Writable value : configured since a moment
		/// </summary>
		public bool SegConfig {
			set {
				if (this.config != value) {
					this.config = value;
				}
			}
			get {
				return this.config; 
			}
		}

		/// <summary>
		/// roots stations of the segment
		/// </summary>
		/// <value>The root station of the segment</value>
		public /*@null@*/NetPlug SegRoot {
			get {
				// Returns the first root NetPlug found, or null if the segment has none.
				foreach (NetPlug cfg in SoftPlug.NetPlugs.GetNetPlugsBySegment(this)) {
					if (cfg.NetPlugIsRoot) {
						return cfg;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Causes a default segment created by Softplug being unchanged.
		/// </summary>
		/// <value><c>true</c> if if seg name unchanged, otherwise (seg name modified or may be) <c>false</c>.</value>
		public bool SegNamePublic
		{
			get
			{
				// True only while the name still equals the generated public name for its type,
				// e.g. "<14M85M name>-<public name>".
				if ((this.type == SegmentType.HomePlug14M85M) && this.name.Equals(Segment.SegDefaultName14M85M + "-" + Segment.SegDefaultNamePublic))
				{
					return true;
				}
				else if (this.type == SegmentType.HomePlugAV && this.name.Equals(Segment.SegDefaultName200M + "-" + Segment.SegDefaultNamePublic))
				{
					return true;
				}
				return false;
			}
		}

		/**
     * Renvoi le nom du segment et sa clé
     * @return name (NEK)
     */
		public override string ToString()
		{
			return this.name + " (" + ((this.NEK != null)? NEK.ToString() : "") + ")";
		}

		/// <summary>
		/// A default public key gets "&lt;type name&gt;-&lt;public name&gt;" if that name is free.
		/// Otherwise names are numbered "&lt;type name&gt;-1", "&lt;type name&gt;-2", and so on.
		/// The counter stays where it stopped, so later calls continue from there.
		/// </summary>
		private string nomParDefaut(HomePlugKey _nek) 
		{
            Debug.WriteLine("nomParDefautDebut _nek=" + _nek.ToString());

			if (_nek.KeyType == HomePlugKeyType.HomePlug14M85M_NEK) {
				if (SelroNor.SoftPlugComp.CompareBytes(_nek.Keyx, HomePlugKeyFields.DEFAULT_KEYX)) {
					string name = Segment.SegDefaultName14M85M + "-" + Segment.SegDefaultNamePublic;
                    Debug.WriteLine("nomParDefautTest name=" + name);
                    Segment seg;
					if ((seg = SoftPlug.Segments.GetSegmentByName(name)) == null) {
						return name;
					}
                    Debug.WriteLine("nomParDefautTest name=" + name + " => " + seg.ToString() );
				}
				while (true) {
					string name = String.Format("{0}-{1}", Segment.SegDefaultName14M85M, Segment.seg14M85MIndex);
                    Debug.WriteLine("nomParDefautTest name=" + name);
					if (SoftPlug.Segments.GetSegmentByName(name) == null) {
						return name;
					}
					Segment.seg14M85MIndex++;
				}
			} else {
				if (SelroNor.SoftPlugComp.CompareBytes(_nek.Keyx, HomePlugKeyFields.AV_DEFAULT_KEYX)) {
					string name = Segment.SegDefaultName200M + "-" + Segment.SegDefaultNamePublic;
					if (SoftPlug.Segments.GetSegmentByName(name) == null) {
						return name;
					}
				}
				while (true) {
					string name = String.Format("{0}-{1}", Segment.SegDefaultName200M, Segment.seg200MIndex);
					if (SoftPlug.Segments.GetSegmentByName(name) == null) {
						return name;
					}
					Segment.seg200MIndex++;
				}
			}
		}

		/// <summary>
		/// Gives "&lt;type name&gt;-&lt;secured name&gt;-N" using the same counter as plain names.
		/// If "-1" is already taken as a plain name, the secured name starts at 2.
		/// </summary>
		public string getNewSecuredName()
		{
			if (this.NEK.KeyType == HomePlugKeyType.HomePlug14M85M_NEK)
			{
				while (true)
				{
					string name = String.Format("{0}-{1}-{2}", Segment.SegDefaultName14M85M, Segment.SegDefaultNameSecured, Segment.seg14M85MIndex);
					if (SoftPlug.Segments.GetSegmentByName(name) == null)
					{
						return name;
					}
					Segment.seg14M85MIndex++;
				}
			}
			else
			{
				while (true)
				{
					string name = String.Format("{0}-{1}-{2}", Segment.SegDefaultName200M, Segment.SegDefaultNameSecured, Segment.seg200MIndex);
					if (SoftPlug.Segments.GetSegmentByName(name) == null)
					{
						return name;
					}
					Segment.seg200MIndex++;
				}
			}
		}

		/// <summary>
		/// Restarts numbering at 1. Names still in use are skipped by the free-name checks.
		/// </summary>
		public static void RazConfig() 
		{
			Segment.seg200MIndex = 1;
			Segment.seg14M85MIndex = 1;
		}

		/// <summary>
		/// Compares to an other segment.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer that indicates the relative order of the segments comparison.
		/// </returns>
		/// <param name="_segment">Other segment.</param>
		/// <exception cref="ArgumentException">Not a segment</exception>
		public int CompareTo(object _segment)
		{
			if (_segment is Segment) {
				return this.name.CompareTo(((Segment) _segment).name);
			} else {
				throw new ArgumentException("not a segment");
			}
		}


		/// <summary>
		/// True if the segment itself changed, or if a NetPlug configured for this segment has
		/// unsaved changes.
		/// </summary>
		public bool MustBeSaved()
		{
			if (this.config) {
				return true; // must be saved
			}
			foreach (NetPlug cfg in SoftPlug.NetPlugs.GetNetPlugsBySegment(this)) {
				if (cfg.MustBeSaved()) {
					if (cfg.NetPlugCfgSegment != null && cfg.NetPlugCfgSegment == this) {
						return true;  // yes must be saved
					}
				}
			}
			return false; // non
		}


		public List<NetPlug> GetLocalNetPlugs() 
		{
			System.Collections.Generic.List<NetPlug> netPlugs = new System.Collections.Generic.List<NetPlug>();
			// A NetPlug that throws while being checked is logged and left out instead of aborting
			// the list.
			foreach (NetPlug cfg in SoftPlug.NetPlugs) {
				try {
					if (cfg.NetPlugIsSegment == this && cfg.NetPlugIsRoot) {
						netPlugs.Add(cfg);
					}
				} catch (Exception ex) {
                    Debug.WriteLine("GetLocalNetPlugs: seg=" + this.ToString() + " netPlug=" + cfg + " => " + ex.Message);
				}
			}
			return netPlugs;
		}

		public List<NetPlug> GetRemoteNetPlugs() 
		{
			System.Collections.Generic.List<NetPlug> retour = new List<NetPlug>();
			foreach (NetPlug cfg in SoftPlug.NetPlugs) {
				try {
					if (cfg.NetPlugIsSegment == this && !(cfg.NetPlugIsRoot)) {
						retour.Add(cfg);
					}
				} catch (Exception ex) {
                    Debug.WriteLine("GetLocalNetPlugs: seg=" + this.ToString() + " netPlug=" + cfg + " => " + ex.Message);
				}
			}
			return retour;
		}
	}

	/// <summary>
	/// Segment collection
	/// </summary>
	public class Segments : KeyedCollection<string, Segment>
	{
		/// <summary>
		/// Placeholder segments made by InitNoSegment, plus the default public segments.
		/// </summary>
		public Segment NoSegment;
		public Segment NoAVSegment;
		public Segment PseudoEmptySegment;
		public Segment HomePlugSegment;
		public Segment HomePlugAVSegment;

		public Segments()
		{
		}

		protected override string GetKeyForItem(Segment _segment)
		{
			return _segment.SegName;	// put segment name as key
		}

		public void InitNoSegment()
		{
			// Each constructor checks SoftPlug.Segments for duplicates, so every placeholder is
			// added before the next one is built. Their keys are hashed from these passphrases.
			this.NoSegment = new Segment("Net_???", SegmentType.HomePlug14M85M, "14M85M??????");
			this.Add(this.NoSegment);
			this.NoAVSegment = new Segment("NetAV_???", SegmentType.HomePlugAV, "AV??????");
			this.Add(this.NoAVSegment);
			this.PseudoEmptySegment = new Segment("Empty", SegmentType.HomePlugAV, "EMPTY??????");
			this.Add(this.PseudoEmptySegment);
		}

		public void InitDefaultSegment(string _public, string _publicAV)
		{
			// default of object HomePlug
			HomePlugKey key =
				new HomePlugKey(HomePlugKeyFields.DEFAULT_KEYX, HomePlugKeyType.HomePlug14M85M_NEK);
			// An existing segment with the default key is reused instead of being created again.
			this.HomePlugSegment = SoftPlug.Segments.GetSegmentByNEK(key);
			if (this.HomePlugSegment == null) {
				// When _public is null the constructor generates the public default name.
				this.HomePlugSegment = new Segment(_public, SegmentType.HomePlug14M85M, key);
				if (this.HomePlugSegment != null) {
					this.HomePlugSegment.SegConfig = true;
					this.Add(this.HomePlugSegment);
				}
			}

			// default object HomePlugAV
			key =
				new HomePlugKey(HomePlugKeyFields.AV_DEFAULT_KEYX, HomePlugKeyType.HomePlugAV_NMK);
			this.HomePlugAVSegment = SoftPlug.Segments.GetSegmentByNEK(key);
			if (this.HomePlugAVSegment == null) {
				this.HomePlugAVSegment = new Segment(_publicAV, SegmentType.HomePlugAV, key);
				if (this.HomePlugAVSegment != null) {
					HomePlugAVSegment.SegConfig = true;
					this.Add(this.HomePlugAVSegment);
				}
			}
		}


		public /*@null@*/ Segment GetSegmentByName(/*@null@*/ string _name)
		{
			try {
				// The indexer throws for a missing or null key; both cases return null.
				return SoftPlug.Segments[_name];
			} catch {
				return null;
			}
		}

		public Segment GetSegmentByNEK(HomePlugKey _segNEK)
		{
			foreach (Segment cfg in SoftPlug.Segments) {
				if (cfg.SegNEK != null && _segNEK.sameKey(cfg.SegNEK)) {
					return cfg;
				}
			}
			return null;
		}

		/// <summary>
		/// Matches only the first _len bytes of the key, capped at the key length.
		/// </summary>
		public Segment GetSegmentByNEK(HomePlugKey _segNEK, int _len)
		{
			foreach (Segment cfg in SoftPlug.Segments) {
				if (cfg.SegNEK != null && _segNEK.sameKey(cfg.SegNEK, _len)) {
					return cfg;
				}
			}
			return null;
		}
		
		public List<Segment> GetSegmentsSorted()
		{
			List<Segment> retour = new List<Segment>();
			foreach (Segment item in this) {
				retour.Add(item);
			}
			// Sorted by name through Segment.CompareTo.
			retour.Sort();
			return retour;
		}
	}
}
