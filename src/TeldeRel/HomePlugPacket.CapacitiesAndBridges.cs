using System;
using System.Net.NetworkInformation;
using System.Diagnostics;
using SoftPlugNetIf;
using SoftPlugMib;

using SelroNor;


namespace TeldeRel
{
	/// <summary>
	/// HomePlug Packet class is derivated from Net packet class
	/// NetIf creates a NetPacket object by default
	/// NetIf creates a HomePlugPacket object if the packet type is the oe of HomePlugAV/IEEE1901
	/// </summary>
	public partial class HomePlugPacket : NetPacket
	{
		#region Decode

		#region DecodeIntellonGetChannelCapacitiesResponse

		/// <summary>
		/// Read a GetChannelCapacitiesResponse and update NetPlugs & Segments accordingly
		/// </summary>
		/// <returns>
		/// always true
		/// </returns>
		public bool DecodeIntellonGetChannelCapacitiesResponse()
		{
			// Get the NetPlug
			// Only replies whose source is a known root NetPlug are used. A NetPlug that is
			// unknown or not root is ignored, and the call still reports success.
			NetPlug np = SoftPlug.NetPlugs.GetNetPlugByMacAddr(this.SrcMacAddr);
			if ((np == null) || (np.NetPlugIsRoot == false))
			{
				// the netPlug may be declared as a crosser
			    return true;
			}

            // Every adapter listed in this reply is moved into the segment of the replying root.
            // This value can be null, and null is then copied to each listed adapter as it is.
            Segment seg = np.NetPlugIsSegment;

			// check length
			byte l = (byte)(HomePlugFields.HOMEPLUG_MMEOUI_LEN + HomePlugFields.HOMEPLUG_MID_LEN);
			// If the reply is too short to hold the OUI and MID, it is counted as truncated and
			// flagged in erreur. It still returns true, so callers cannot tell it apart from a
			// decoded reply.
			if ((MELEN < l) || (MacLength < (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + l)))
			{
				PacketTropCourt++;
				erreur = true;
				return true;
			}

            // The direction is not read from the reply. It comes from the static flag that the
            // last SendGetChannelCapacities call set. If a TX request and an RX request are both
            // outstanding, a reply can be decoded in the wrong direction.
            if (channelCapacitiesTxRequest)
            {
                // Boucle pour les entrées
                for (int i = 0; i < 32; i++)
                {
                    // position de chaque table
			        int posInTrame = MMEoffset + GetChannelCapacitiesFields.TX1_POS + (i * GetChannelCapacitiesFields.TX1_LEN);                    
			        // The bound is the declared MELEN plus the MME header length, not data.Length.
			        // Entries past the declared length are ignored even if bytes are present, and
			        // the loop never reads more than 32 entries.
			        if (posInTrame + GetChannelCapacitiesFields.TX1_LEN > (MELEN + HomePlugFields.HOMEPLUG_MMEHEADER_LEN))
				    {
					    break;
				    }

                    //tx macaddr
			        byte[] _txAddrSrc = new byte[GetChannelCapacitiesFields.TX_ADDRESS_LEN];
			        Array.Copy(data, posInTrame + GetChannelCapacitiesFields.TX_ADDRESS_POS, _txAddrSrc, 0, GetChannelCapacitiesFields.TX_ADDRESS_LEN);

                    // skip multicast
			        if ((_txAddrSrc[0] & 1) == 1)
			        {
                        // Bit 0 of the first address byte marks a group address. Multicast and
                        // broadcast entries have no adapter behind them.
                        continue;
			        }

			        NetPlug npi = SoftPlug.NetPlugs.GetNetPlugByMacAddr(_txAddrSrc);
			        if (npi != null)
			        {
						// Any adapter listed by a root is demoted, so only the replying NetPlug
						// keeps the root role in this segment.
						if (npi.NetPlugIsRoot)
						{
							npi.NetPlugIsRoot = false;
						}

						if (npi.NetPlugIsSegment != seg)
						{
							npi.NetPlugIsSegment = seg;
						}

						// The count is a big-endian 16-bit value. For example, bytes 0x01 0x2C
						// give 256 + 44 = 300.
						double bitsPerSymbol = (data[posInTrame + GetChannelCapacitiesFields.TX_BYTES_POS + 1] + (256 * data[posInTrame + GetChannelCapacitiesFields.TX_BYTES_POS]));
						double rate = this.getPhyRate(bitsPerSymbol);

						// A TX-capacity reply from the root gives the listed adapter's receive
						// rate. That is why the TX branch writes NetPlugRateRx and the RX branch
						// writes NetPlugRateTx.
						npi.NetPlugRateRx = (int)rate;
			        }
                }
            }
            else
            {
                // Boucle pour les entrées
                for (int i = 0; i < 32; i++)
                {
                    // position de chaque table
			        int posInTrame = MMEoffset + GetChannelCapacitiesFields.RX1_POS + (i * GetChannelCapacitiesFields.RX1_LEN);                    
			        if (posInTrame + GetChannelCapacitiesFields.RX1_LEN > (MELEN + HomePlugFields.HOMEPLUG_MMEHEADER_LEN))
				    {
					    break;
				    }

                    //RX macaddr
			        byte[] _rxAddrSrc = new byte[GetChannelCapacitiesFields.RX_ADDRESS_LEN];
			        Array.Copy(data, posInTrame + GetChannelCapacitiesFields.RX_ADDRESS_POS, _rxAddrSrc, 0, GetChannelCapacitiesFields.RX_ADDRESS_LEN);

                    // skip multicast
			        if ((_rxAddrSrc[0] & 1) == 1)
			        {
                        continue;
			        }
			        NetPlug npi = SoftPlug.NetPlugs.GetNetPlugByMacAddr(_rxAddrSrc);
			        if (npi != null)
			        {
						if (npi.NetPlugIsRoot)
						{
							npi.NetPlugIsRoot = false;
						}

						if (npi.NetPlugIsSegment != seg)
						{
							npi.NetPlugIsSegment = seg;
						}

						double bitsPerSymbol = (data[posInTrame + GetChannelCapacitiesFields.RX_BYTES_POS + 1] + (256 * data[posInTrame + GetChannelCapacitiesFields.RX_BYTES_POS]));
						double rate = this.getPhyRate(bitsPerSymbol);

						// This mirrors the TX branch. The root's RX capacity toward an adapter is
						// that adapter's transmit rate.
						npi.NetPlugRateTx = (int)rate;
			        }
                }
            }       

			return true;
		}

        double getPhyRate(double _mmePhyRateValue)
		{
			// The raw rate is value × 8 / 336. For example, 4200 gives 4200 × 8 / 336 = 100, and
			// 300 gives about 7.14.
			double rawRate = (_mmePhyRateValue * 8.0) / 336.0;
			double rate;

			if (rawRate <= MAX_TRUE_RATE)
			{
				rate = rawRate;
			}
			else if (rawRate > MAX_TRUE_RATE && rawRate <= MAX_HP1_RATE)
			{
				// Between MAX_TRUE_RATE and MAX_HP1_RATE, the raw rate is mapped linearly onto the
				// range MAX_TRUE_RATE to MARKET_HP1_RATE. The value at the lower edge is kept, so
				// the curve is continuous there.
				rate = ((rawRate - MAX_TRUE_RATE) / (MAX_HP1_RATE - MAX_TRUE_RATE)) * (MARKET_HP1_RATE - MAX_TRUE_RATE) + MAX_TRUE_RATE;
			}
			else
			{
				// Above MAX_HP1_RATE, the range up to MAX_TURBO_RATE is mapped onto
				// MARKET_HP1_RATE to MARKET_TURBO_RATE. Raw rates above MAX_TURBO_RATE are
				// extrapolated on the same line, not clamped.
				rate = ((rawRate - MAX_HP1_RATE) / (MAX_TURBO_RATE - MAX_HP1_RATE)) * (MARKET_TURBO_RATE - MARKET_HP1_RATE) + MARKET_HP1_RATE;
			}

			return rate;
		}
		
		#endregion DecodeIntellonGetChannelCapacitiesResponse

		#region Send GetChannelCapacities

		public static bool SendGetChannelCapacities(bool _txCapacities)
		{
			// With no address given, the request is broadcast, so every adapter that answers gets
			// decoded.
			return SendGetChannelCapacities(_txCapacities, HomePlugFields.MAC_BROADCAST);
		}

        /// <summary>
        /// Send Request for TX or RX channel capacities from the NetPlug defined by _macAddr
        /// </summary>
        /// <param name="_txCapacities">if true ask for the TX channel carac, else ask for the RX ones</param>
        /// <param name="_macAddr">The destination mac address</param>
        /// <returns></returns>
		public static bool SendGetChannelCapacities(bool _txCapacities, PhysicalAddress _macAddr)
		{
			// Creation of the packet
			byte[] buf = new byte[64];
			// The packet length starts at the MAC header length and then grows by the MME header
			// length and the payload length. Only this many bytes of the 64-byte buffer are sent.
			int hpPacketLength = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

			// MME length
			byte _MMElength = 0;

			// MMoffset
			int MMoffset = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;

			//For each MME entry,  MMEOUI + MID + direction flag
			
			//MMEOUI
			buf[MMoffset + HomePlugFields.HOMEPLUG_MMEOUI_POS] = HomePlugFields.HOMEPLUG_MMEOUI[0];
			buf[MMoffset + HomePlugFields.HOMEPLUG_MMEOUI_POS + 1] = HomePlugFields.HOMEPLUG_MMEOUI[1];
			buf[MMoffset + HomePlugFields.HOMEPLUG_MMEOUI_POS + 2] = HomePlugFields.HOMEPLUG_MMEOUI[2];
			//MM ID
            buf[MMoffset + HomePlugFields.HOMEPLUG_MID_POS] = HomePlugFields.HOMEPLUG_DIRECTION_REQUEST;
            // The MID is the request direction value plus 24. The request code is added onto the
            // direction base, so the line above must run first.
            buf[MMoffset + HomePlugFields.HOMEPLUG_MID_POS] += (byte)HomePlugMID.GetChannelCapacities;
            //Direction flag
			buf[MMoffset + GetChannelCapacitiesFields.DIRECTION_FLAG_POS] = (byte)(_txCapacities ? GetChannelCapacitiesFields.DIRECTION_FLAG_TX : GetChannelCapacitiesFields.DIRECTION_FLAG_RX);

			// update lengths
			_MMElength += (byte)(HomePlugFields.HOMEPLUG_MMEOUI_LEN + HomePlugFields.HOMEPLUG_MID_LEN + GetChannelCapacitiesFields.DIRECTION_FLAG_LEN);
			
			// update MMHeader : MCTRL, MEHDR and MELEN
			buf[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
			buf[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.VendorSpecific;
			buf[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = _MMElength;

			// Add header length
			hpPacketLength += (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + _MMElength);

			// Send
            channelCapacitiesTxRequest = _txCapacities;
			// The static direction flag is set before sending, so a reply that arrives quickly is
			// decoded in the right direction. It stays set even when the send fails.
			try
			{
				NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, buf, hpPacketLength);
			}
			catch (Exception _e)
			{
				// A send failure is logged and reported as false; it is not thrown to the caller.
				SoftPlugLogger.Info("SendGetChannelCharacteristics error :" + _e.Message);
				return false;
			}
			return true;
		}

		#endregion		

        #region get bridgin

		#region Decode Bridging Characteristics

		/// <summary>
		/// This decodes a bridging reply. The control byte selects a remote table, which is handled
		/// here, or a local table, which is handed to DecodeLocalBridgingCharacteristics. Truncated
		/// replies return true with erreur set, and malformed tables return false.
		/// </summary>
		public bool DecodeBridgingCharacteristics()
		{
			// check length
			if ((MELEN < GetBridgeCharFields.MME_MIN_LEN) || MacLength < (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + GetBridgeCharFields.MME_MIN_LEN))
			{
				PacketTropCourt++;
				erreur = true;
				return true;
			}

			// Only the type bits of the control byte are compared. Any value other than remote,
			// including unknown types, is decoded as local.
			if ((data[MMEoffset + GetBridgeCharFields.BRIDGE_CTRL_POS] & GetBridgeCharFields.BRIDGE_CTRL_TYPE_MASK) == GetBridgeCharFields.BRIDGE_CTRL_TYPE_REMOTE)
			{
				if (MELEN < GetBridgeCharFields.MME_MIN_REMOTE_LEN || MacLength < (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + GetBridgeCharFields.MME_MIN_REMOTE_LEN))
				{
					PacketTropCourt++;
					erreur = true;
					return true;
				}
			}
			else
			{
				return this.DecodeLocalBridgingCharacteristics();
			}

			// Get the NetPlug
			NetPlug np = SoftPlug.NetPlugs.GetNetPlugByMacAddr(this.SrcMacAddr);
			if (np == null)
			{
				return true;
			}

			// A NetPlug that answers a bridging request is taken as the root, and its protocol is
			// forced to HomePlug14M.
			if (np.NetPlugIsRoot == false)
			{
				np.NetPlugIsRoot = true;
			}
			
			if (np.NetPlugProtocol != HomePlugProtocol.HomePlug14M)
			{
				np.NetPlugProtocol = HomePlugProtocol.HomePlug14M;
			}

			// get segment
			Segment seg = np.NetPlugIsSegment;
			// With no segment, the listed adapters cannot be attached, so the table is skipped.
			if (seg == null)
			{
				return true;
			}

			int offsetBridge = MMEoffset + GetBridgeCharFields.BRIDGE1_POS;
			// The offset for each table is the previous table's length. That length is 0 for the
			// first table, so the first table starts exactly at BRIDGE1_POS.
			int getBridgeMinLen = 0;

			//Foreach bridge table
			for (int _bridgeNum = 0; _bridgeNum < 2; _bridgeNum++)
			{
				// update bridge table position
				offsetBridge += getBridgeMinLen;

				// DA offset overflow
				if ((offsetBridge + GetBridgeCharFields.BRIDGE_DA_LEN + GetBridgeCharFields.BRIDGE_DAS_LEN) > (data.Length))
				{
					System.Diagnostics.Debug.WriteLine("decodeBridgingCharacteristics netPlug=" + SrcMacAddrStr + " bridge Num=" + _bridgeNum + " Err : offsetBridge=" + offsetBridge + " / dataLength=" + data.Length);
					erreur = true;
					return false;
				}

				// get DAS
				byte _das = data[offsetBridge + GetBridgeCharFields.BRIDGE_DAS_POS];

				// sous tab length
				getBridgeMinLen = GetBridgeCharFields.BRIDGE1_MINLEN + _das * GetBridgeCharFields.HOST_LEN;

				// security
				if ((_das > 16) || ((offsetBridge + getBridgeMinLen) > (data.Length)))
				{
					System.Diagnostics.Debug.WriteLine("decodeBridgingCharacteristics netPlug=" + SrcMacAddrStr + " bridge Num=" + _bridgeNum + " Err : DAS=" + _das);
					erreur = true;
					return false;
				}

				// create mac addr
				byte[] _da = new byte[GetBridgeCharFields.BRIDGE_DA_LEN];
				Array.Copy(data, offsetBridge + GetBridgeCharFields.BRIDGE_DA_POS, _da, 0, GetBridgeCharFields.BRIDGE_DA_LEN);

				// skip multicast
				if (((_da[0] & 1) == 1) || ((_da[0] == 0) && (_da[1] == 0) && (_da[2] == 0) && (_da[3] == 0) && (_da[4] == 0) && (_da[5] == 0)))
				{
					continue;
				}

				NetPlug _npc = SoftPlug.NetPlugs.GetNetPlugByMacAddr(_da);
				if (_npc != null)
				{
					// The remote adapter is demoted from root and joined to the replier's segment,
					// as in the channel-capacity decode.
					if (_npc.NetPlugIsRoot != false)
					{
						_npc.NetPlugIsRoot = false;
					}
					if (_npc.NetPlugIsSegment != seg)
					{
						_npc.NetPlugIsSegment = seg;
					}

					// hosts table
					for (int i = 0; i < _das; i++)
					{
						// offset pour un host de la 1ere table
						int h1 = offsetBridge + GetBridgeCharFields.BRIDGE_HOST1_POS + GetBridgeCharFields.BRIDGE_HOST1_LEN * i;

						// host mac
						byte[] _hostH1 = new byte[GetBridgeCharFields.HOST_LEN];
						Array.Copy(data, h1 + GetBridgeCharFields.HOST_POS, _hostH1, 0, GetBridgeCharFields.HOST_LEN);

						// skip multicast
						if ((_hostH1[0] & 1) == 1)
						{
							continue;
						}

						// A new host is attached to the remote adapter. A known host is moved to
						// it and touched only if it pointed elsewhere.
						Station _stat = SoftPlug.Stations.GetStationByMacAddr(_hostH1);
						if (_stat == null)
						{
							try
							{
								_stat = new Station(_hostH1, null, StationType.OTHER, _npc, null, false);
								if (_stat != null)
								{
									_stat.Touch();
									SoftPlug.Stations.Add(_stat);
								}
							}
							catch (Exception _e)
							{
								// Any failure while building a station stops decoding of the
								// remaining hosts and tables.
								SoftPlugLogger.Info("DecodeBridgingCharacteristics: Remote NetPlug=" + HexEncoding.ToString(_da) + " Station=" + HexEncoding.ToString(_hostH1) + " ERR=" + _e.Message);
								return false;
							}
						}
						else
						{
							if (_stat.StaIsNetPlug != _npc)
							{
								_stat.StaIsNetPlug = _npc;
								_stat.Touch();
							}
						}
					}
				}
			}
			return true;	// all done and no more to do
		}

        /// <summary>
        /// This decodes a local bridging table. Its hosts go to the local pseudo NetPlug, not to
        /// the replying adapter.
        /// </summary>
        private bool DecodeLocalBridgingCharacteristics()
		{
			// check length
			if ((MELEN < GetBridgeCharFields.MME_MIN_LOCAL_LEN) || MacLength < (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + GetBridgeCharFields.MME_MIN_LOCAL_LEN))
			{
				PacketTropCourt++;
				erreur = true;
				return true;
			}

			// Get the NetPlug
			NetPlug np = SoftPlug.NetPlugs.GetNetPlugByMacAddr(this.SrcMacAddr);
			if (np == null)
			{
				return true;
			}

            if (np.NetPlugIsRoot == false)
            {
                np.NetPlugIsRoot = true;
            }
            if (np.NetPlugProtocol != HomePlugProtocol.HomePlug14M)
            {
                np.NetPlugProtocol = HomePlugProtocol.HomePlug14M;
            }

			//on teste le netplug root pour le remonter dans toutes les stations jointes autonomes !
			NetPlug root = SoftPlug.NetPlugs.PseudoNetPlugLocale;

			// DAS
			byte _das = data[MMEoffset + GetBridgeCharFields.LOC_DAS_POS];
			int offsetBridge = MMEoffset + GetBridgeCharFields.LOC_HOST1_POS;

			// security
			if ((_das > 16) || ((offsetBridge + _das * GetBridgeCharFields.LOC_HOST1_LEN) > (data.Length)))
			{
				System.Diagnostics.Debug.WriteLine("decodeLocalBridgingCharacteristics netPlug=" + SrcMacAddrStr + " Err : DAS=" + _das);
				erreur = true;
				return false;
			}

			//host mac
			for (int i = 0; i < _das; i++)
			{
				// offset to the host entry
				offsetBridge = MMEoffset + GetBridgeCharFields.LOC_HOST1_POS + i * GetBridgeCharFields.LOC_HOST1_LEN;

				//host mac
				byte[] _hostH1 = new byte[GetBridgeCharFields.HOST_LEN];
				Array.Copy(data, offsetBridge + GetBridgeCharFields.HOST_POS, _hostH1, 0, GetBridgeCharFields.HOST_LEN);

				// skip multicast
				if ((_hostH1[0] & 1) == 1)
				{
					continue;
				}

				Station _stat = SoftPlug.Stations.GetStationByMacAddr(_hostH1);
				if (_stat == null)
				{
					try
					{
						// Failure to create a station is skipped silently, and decoding continues
						// with the next host.
						_stat = new Station(_hostH1, null, StationType.OTHER, root, null, false);
						if (_stat != null)
						{
							_stat.Touch();
							SoftPlug.Stations.Add(_stat);
						}
					}
					catch
					{
						// do not log this error since it is almost surely a bridgingCharact of a station that has not sent any packet (old station)
						continue;	// not a fatal error
					}
				}
				else
				{
					if (_stat.StaIsNetPlug != root)
					{
						// only changes the netplug if the station is not already attached to a non root netplug
						if ((_stat.StaIsNetPlug == null) || (_stat.StaIsNetPlug.NetPlugIsRoot) || (!_stat.StaPresent))
						{
							_stat.StaIsNetPlug = root;
						}
						else
						{
							continue;	// do not modify the station if it is present on a local netplug
						}
						_stat.Touch();
					}
					else
					{
						_stat.Touch();
					}
				}
			}
			return true;	// all done and no more to do
		}

		#endregion Decode Bridging Characteristics

		#region Send Get Bridging Characteristics

		public static bool SendGetBridgingCharacteristics(bool _remote, byte _bridgeIndex)
		{
			return SendGetBridgingCharacteristics(_remote, _bridgeIndex, HomePlugFields.MAC_BROADCAST);
		}

		public static bool SendGetBridgingCharacteristics(bool _remote, byte _bridgeIndex, PhysicalAddress _macAddr)
		{
			// The buffer is MME_REMOTE_LEN plus 64 bytes, so the remote-length payload fits after
			// the headers.
			byte[] buf = new byte[GetBridgeCharFields.MME_REMOTE_LEN + 64];
			int hpPacketLength = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

			// MME length
			int _MMElength = 0;

			// MMoffset
			int MMEoffset = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;

			// For each entry, MID + CTRL

			// MCtrl
			buf[MMEoffset + GetBridgeCharFields.BRIDGE_CTRL_POS] = (byte)(GetBridgeCharFields.BRIDGE_CTRL_ACTION_GET + (_remote ? GetBridgeCharFields.BRIDGE_CTRL_TYPE_REMOTE : GetBridgeCharFields.BRIDGE_CTRL_TYPE_LOCAL) + _bridgeIndex);

			// update length
			_MMElength += GetBridgeCharFields.MME_REMOTE_LEN;

			// update MMHeader : MCTRL, MEHDR and MELEN
			buf[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
			buf[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.BridgingCharacteristics;
			buf[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = (byte)_MMElength;

			// Add MME length
			hpPacketLength += (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + _MMElength);

			// Send
			try
			{
				NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, buf, hpPacketLength);
			}
			catch (Exception _e)
			{
				SoftPlugLogger.Info("SendGetBridgingCharacteristics :" + _e.Message);
				return false;
			}
			return true;
		}

		#endregion Send GetBridgingCharacteristics

		#endregion

		#region Get Bridging Characteristics V1.5

		#region Decode Get Bridge Request Intellon V1.5

		public bool DecodeIntellonGetLocalBridgeRequestV1_5()
		{
			// Nothing to do
			return true;
		}

		#endregion Decode GetBridge Request

		#region Decode Get Local Bridge Response V1.5

		/// <summary>
		/// Local V1.5 replies are used only from a root NetPlug. Unlike the older decoder, this one
		/// does not promote the source to root.
		/// </summary>
		public bool DecodeIntellonGetLocalBridgeResponseV1_5()
		{
			// check length sur min => nombre de entrée inconnu au depart
			if ((MELEN < GetLocalBridgeFieldsV1_5.MME_MIN_LEN) || MacLength < (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + GetLocalBridgeFieldsV1_5.MME_MIN_LEN))
			{
				PacketTropCourt++;
				erreur = true;
				return true;
			}
			// Get the NetPlug
			NetPlug np = SoftPlug.NetPlugs.GetNetPlugByMacAddr(this.SrcMacAddr);
			if (np == null)
			{
				return true;
			}

			if (np.NetPlugIsRoot == false)
			{
                return true;
			}

			//on teste le netplug root pour le remonter dans toutes les stations jointes autonomes !
			NetPlug root = SoftPlug.NetPlugs.PseudoNetPlugLocale;

			// DAS
			byte _das = data[MMEoffset + GetLocalBridgeFieldsV1_5.DAS_POS];
			// security
			if ((_das > 16) || ((MMEoffset + GetLocalBridgeFieldsV1_5.DA1_POS + _das * GetLocalBridgeFieldsV1_5.DA1_LEN) > (data.Length)))
			{
				PacketTropCourt++;
				erreur = true;
				return true;
			}

			//host mac
			for (int i = 0; i < _das; i++)
			{
				// offset pour un host de la 1ere table
				int h1 = MMEoffset + GetLocalBridgeFieldsV1_5.DA1_POS + i * GetLocalBridgeFieldsV1_5.DA1_LEN;

				//host mac
				byte[] _hostH1 = new byte[GetLocalBridgeFieldsV1_5.DA_LEN];
				Array.Copy(data, h1 + GetLocalBridgeFieldsV1_5.DA_POS, _hostH1, 0, GetLocalBridgeFieldsV1_5.DA_LEN);

				// skip multicast
				if ((_hostH1[0] & 1) == 1)
				{
					continue;
				}

				Station _stat = SoftPlug.Stations.GetStationByMacAddr(_hostH1);
				if (_stat == null)
				{
					try
					{
						_stat = new Station(_hostH1, null, StationType.OTHER, root, null, false);
						if (_stat != null)
						{
							_stat.Touch();
							SoftPlug.Stations.Add(_stat);
						}
					}
					catch
					{
						// do not log this error since it is almost surely a bridgingCharact of a station that has not sent any packet (old station)
						continue;	// not a fatal error
					}
				}
				else
				{
					if (_stat.StaIsNetPlug != root)
					{
						// only changes the netplug if the station is not already attached to a non root netplug
						if ((_stat.StaIsNetPlug == null) || (_stat.StaIsNetPlug.NetPlugIsRoot) || (!_stat.StaPresent))
						{
							_stat.StaIsNetPlug = root;
						}
						else
						{
							continue;	// do not modify the station if it is present on a local netplug
						}
						_stat.Touch();
					}
					else
					{
						_stat.Touch();
					}
				}
			}	
			return true;	// all done and no more to do
		}

		#endregion Decode Get Local Bridge Response Intellon V1.5

		#region Send Get Bridging Characteristics V1.5

		public static bool SendGetLocalBridgeV1_5()
		{
			return SendGetLocalBridgeV1_5(HomePlugFields.MAC_BROADCAST);
		}

		public static bool SendGetLocalBridgeV1_5(PhysicalAddress _macAddr)
		{
			byte[] buf = new byte[64];
			int hpPacketLength = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

			// MME length
			int _MMElength = 0;

			// MMoffset
			int MMEoffset = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;

			//MM ID
			buf[MMEoffset + GetLocalBridgeFieldsV1_5.MID_POS] = (byte)HomePlugMID.GetLocalBridgeTable;
			_MMElength += GetLocalBridgeFieldsV1_5.MID_LEN;
		
			// update MMHeader : MCTRL, MEHDR and MELEN
			buf[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
			buf[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.VendorSpecificFromHost;
			buf[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = (byte)_MMElength;

			// Add header length
			hpPacketLength += (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + _MMElength);

			// Send
			try
			{
				NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, buf, hpPacketLength);
			}
			catch (Exception _e)
			{
				SoftPlugLogger.Info("SendGetLocalBridge error :" + _e.Message);
				return false;
			}
			return true;
		}

		#endregion Send GetSetting    
    
		#region Decode GetBridge Request INTELLON

		public bool DecodeIntellonGetRemoteBridgeRequestV1_5()
		{
			// Nothing to do
			return true;
		}

		#endregion Decode GetBridge Request

		/// <summary>
		/// Each entry pairs a remote adapter with a host behind it. Entries are skipped if either
		/// address is multicast, if the two are equal, or if the adapter is unknown.
		/// </summary>
		public bool DecodeIntellonGetRemoteBridgeResponseV1_5()
		{
			// check length sur min => nombre de entrée inconnu au depart
			if ((MELEN < GetRemoteBridgeFieldsV1_5.MME_MIN_LEN) || MacLength < (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + GetRemoteBridgeFieldsV1_5.MME_MIN_LEN))
			{
				PacketTropCourt++;
				erreur = true;
				return true;
			}
			// Get the NetPlug
			NetPlug np = SoftPlug.NetPlugs.GetNetPlugByMacAddr(this.SrcMacAddr);
			if (np == null)
			{
				return true;
			}

			// DAS
			byte _das = data[MMEoffset + GetRemoteBridgeFieldsV1_5.DAS_POS];
			// security
			if ((_das > 16) || ((MMEoffset + GetRemoteBridgeFieldsV1_5.DA1_POS + _das * GetRemoteBridgeFieldsV1_5.DA1_LEN) > (data.Length)))
			{
				PacketTropCourt++;
				erreur = true;
				return true;
			}

			//host mac
			for (int i = 0; i < _das; i++)
			{
				// offset pour un host de la 1ere table
				int h1 = MMEoffset + GetRemoteBridgeFieldsV1_5.DA1_POS + i * GetRemoteBridgeFieldsV1_5.DA1_LEN;

				// remote macAddr
				byte[] _remote = new byte[GetRemoteBridgeFieldsV1_5.REMOTE_LEN];
				Array.Copy(data, h1 + GetRemoteBridgeFieldsV1_5.REMOTE_POS, _remote, 0, GetRemoteBridgeFieldsV1_5.REMOTE_LEN);

				// skip multicast
				if ((_remote[0] & 1) == 1)
				{
					continue;
				}

				//host mac
				byte[] _host = new byte[GetLocalBridgeFieldsV1_5.DA_LEN];
				Array.Copy(data, h1 + GetLocalBridgeFieldsV1_5.DA_POS, _host, 0, GetLocalBridgeFieldsV1_5.DA_LEN);

				// skip multicast
				if ((_host[0] & 1) == 1)
				{
					continue;
				}

                // Gérer le cas du NetplugAddr = HostMacAddr : c'est la remonté repeteur dans la réponse
                if (SoftPlugComp.CompareBytes(_host, _remote))
                {
                    continue; // on ne controle que la station en cours et on poursuit avec la suivante
                }


                NetPlug _npc = SoftPlug.NetPlugs.GetNetPlugByMacAddr(_remote);
                if (_npc == null)
                {
                    continue;
                }

				Station _stat = SoftPlug.Stations.GetStationByMacAddr(_host);
				if (_stat == null)
				{
					try
					{
						_stat = new Station(_host, null, StationType.OTHER, _npc, null, false);
						if (_stat != null)
						{
							_stat.Touch();
							SoftPlug.Stations.Add(_stat);
						}
					}
					catch (Exception _e)
					{
						SoftPlugLogger.Info("DecodeRemoteBridge: Remote NetPlug=" + SrcMacAddrStr + ">" + _npc  + " Station=" + _host + " ERR=" + _e.Message);
						// A failure to create a station ends decoding of the remaining entries.
						return false;
					}
				}
				else
				{
					// A remote reply always reassigns the station, even if it is present on
					// another NetPlug, unlike the local rule.
					if (_stat.StaIsNetPlug != _npc)
					{
						_stat.StaIsNetPlug = _npc;
						_stat.Touch();
					}
					else
					{
						_stat.Touch();
					}
				}
			}	
			return true;	// all done and no more to do
		}

		#region Send Get Bridging Characteristics V1.5

		public static bool SendGetRemoteBridgeV1_5()
		{
			return SendGetRemoteBridgeV1_5(HomePlugFields.MAC_BROADCAST);
		}

		public static bool SendGetRemoteBridgeV1_5(PhysicalAddress _macAddr)
		{
			byte[] buf = new byte[64];
			int hpPacketLength = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

			// MME length
			int _MMElength = 0;

			// MMoffset
			int MMEoffset = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;

			//MM ID
			buf[MMEoffset + GetLocalBridgeFieldsV1_5.MID_POS] = (byte)HomePlugMID.GetRemoteBridgeTable;
			_MMElength += GetRemoteBridgeFieldsV1_5.MID_LEN;
		
			// update MMHeader : MCTRL, MEHDR and MELEN
			buf[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
			buf[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.VendorSpecificFromHost;
			buf[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = (byte)_MMElength;

			// Add header length
			hpPacketLength += (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + _MMElength);

			// Send
			try
			{
				NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, buf, hpPacketLength);
			}
			catch (Exception _e)
			{
				SoftPlugLogger.Info("SendGetRemoteBridge error :" + _e.Message);
				return false;
			}
			return true;
		}

		#endregion Send GetSetting    
    

		#endregion

		#region Get Bridging Characteristics V1.6

		#region Decode Get Local Bridge Intellon Request V1_6

		public bool DecodeIntellonGetLocalBridgeRequestV1_6()
		{
			// Nothing to do
			return true;
		}

		#endregion
		#endregion

		#endregion Decode
	}
}
