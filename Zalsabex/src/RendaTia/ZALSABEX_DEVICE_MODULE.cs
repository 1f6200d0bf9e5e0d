/*
 * Connects one SIMPL+ device module instance to the Zalsabex output handling. Integer and string
 * inputs from SIMPL+ arrive through the *_In methods, which raise matching *_Read events; state
 * goes back to SIMPL+ through the *_Write methods, which call delegate properties that the SIMPL+
 * side assigns. Registration with RENDATIA_MODULE needs two things, in either order: a non-null
 * name from SetName and the first Ready_In signal. Whichever of the two comes second builds the
 * CRPC connection's OutputHandler and registers the device. ReplaceOutput, ZalsabexReconnect and
 * ZalsabexDisconnect then forward to that handler, so they assume registration has already
 * happened.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;

using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes
using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp.Net;

using Zalsabex;
using Zalsabex.Api;
using Zalsabex.JSONExtensions;

namespace RendaTia
{
	public class ZALSABEX_DEVICE_MODULE
    {
		#region General
		/// <summary>
		/// Null until the first Ready_In call reaches CrestronReady; ev_crpc_in checks for null
		/// because join data can arrive before then.
		/// </summary>
		private CRPCConnectionHelper.CRPCConnection _connection;
		/// <summary>
		/// Created only inside _try_register, so ReplaceOutput, ZalsabexReconnect and
		/// ZalsabexDisconnect dereference null if they are called before both the name and the
		/// ready signal have arrived.
		/// </summary>
		private OutputHandler _handler;
		/// <summary>
		/// Holds the output id last passed to ReplaceOutput; it starts as null, so the first call
		/// always counts as a change.
		/// </summary>
		private string _outputid;
		/// <summary>
		/// Set by every ReplaceOutput call from the settings dictionary and used only by
		/// GetImageUrl; until then string.Format inserts an empty host.
		/// </summary>
		private string _http_ip_port;

		/// <summary>
		/// Shared by every instance in the process and advanced atomically, so IDs are unique even
		/// when modules are built on different threads; the first instance gets 1.
		/// </summary>
		static int _id_gen = 0;

		public static int IdGen { get { return _id_gen; } }

		public string Name { get { return _name; } }

		public int ID { get { return _id; } }

		int _id;
		/// <summary>
		/// Subscribes CrestronReady to Ready_Read so that the first Ready_In pulse from SIMPL+
		/// starts the CRPC connection; the name is left null until SetName supplies it.
		/// </summary>
		public ZALSABEX_DEVICE_MODULE()
        {
			_name = null;
			_crestron_ready = false;
			Ready_Read += new intcallback( CrestronReady );
			_id = Interlocked.Increment( ref _id_gen );
    }

		public delegate void intcallback( int i );
		public delegate void simplstringcallback( Crestron.SimplSharp.SimplSharpString s );
		public delegate void stringcallback( string s );
		#endregion

		#region Crestron to SIMPL

		string _name;
		bool _crestron_ready;
		/// <summary>
		/// Runs its body at most once per instance; later Ready_In calls with any value are ignored
		/// because _crestron_ready stays true.
		/// </summary>
		public void CrestronReady( int i ) {
			if( !_crestron_ready ) {
				_crestron_ready = true;

				// The inbound route is hooked before the connection exists, and ev_crpc_in's null
				// check covers join data that arrives in that gap.
				CRPC_Read += new simplstringcallback( ev_crpc_in );
				_connection = new CRPCConnectionHelper.CRPCConnection();
				// CRPC_Write is handed to the connection as its outbound callback, so every string
				// the connection sends leaves through CRPC_Out to SIMPL+.
				_connection.Initialize( new Crestron.CRPC.simplsharpstringcallback( CRPC_Write ), 41800, 0, true, true );
				// Registers at once if SetName has already supplied a name; otherwise SetName
				// completes registration later.
				_try_register();
			}
		}

		/// <summary>
		/// Only the first call takes effect; later calls only write a trace and keep the original
		/// name, even if the arguments differ.
		/// </summary>
		public void SetName( string instance_name, string reference_name)
		{
			Zalsabex.Debug.WriteTrace( "[device module] SetName, instance name: {0}, reference name: {1}, current name: {2}",
				instance_name, reference_name, _name );

			if( _name == null )
			{
				// Drops the last four characters of instance_name, so "Player_001" with reference
				// "Kitchen" gives "Player: Kitchen"; an instance name shorter than four characters
				// makes Substring throw, and a null one throws before the name is set.
				var name = String.Format("{0}: {1}",
					instance_name.Substring( 0, instance_name.Length - 4 ),
					reference_name );

				Zalsabex.Debug.WriteTrace( "[device module] SetName, name: {0}", name );

				_name = name;

				_try_register();
			}
		}

		/// <summary>
		/// Called from both SetName and CrestronReady, and each of those runs its body once, so in
		/// sequential use the body below runs exactly once: on whichever call arrives second.
		/// </summary>
		void _try_register() {
			Zalsabex.Debug.WriteTrace( "[device module] try_register, name: {0}, name == null? {1}, crestron_ready: {2}",
				_name, _name == null , _crestron_ready );
			if( _name != null && _crestron_ready ) {
				Zalsabex.Debug.WriteTrace( "[device module] try_register inside if, id: {0}", _id );
				// The handler receives this module, so it can drive the *_Write outputs, and the
				// shared connection for CRPC traffic.
				_handler = new OutputHandler( this, _name, _connection, null );
				// Registration comes after the handler exists, because code reached through the
				// registry may call ReplaceOutput, which uses _handler.
				RENDATIA_MODULE.RegisterDevice( this );
				Zalsabex.Debug.WriteTrace( "[device module] try_register end" );
			}
		}

		/// <summary>
		/// Builds an HTTP URL for an image on the host in _http_ip_port, adding only the options
		/// that are set.
		/// </summary>
		public string GetImageUrl( string image_key, Zalsabex.Api.ScaleType scale, 
				int? width, int? height, Zalsabex.Api.ImageFormat format) {

			System.Text.StringBuilder query = new System.Text.StringBuilder();
			// Scale names are lowercased, while format names below keep the enum's own casing.
			if( scale != ScaleType.None )      query.Append("scale="  + scale.ToString().ToLower() + "&");
			if( width.HasValue )               query.Append("width="  + width + "&");
			if( height.HasValue )              query.Append("height=" + height + "&");
			if( format != ImageFormat.Unspecified ) query.Append("format=" + format.ToString() + "&");
			// Each parameter is appended with a trailing "&" and the last one is trimmed; with
			// width 300 and nothing else set, the query is "width=300". With no options set, the
			// URL ends in a bare "?".
			return string.Format("http://{0}/api/image/{1}?{2}",
				_http_ip_port, image_key, query.ToString().TrimEnd('&'));
		}

		/// <summary>
		/// Refreshes the image host from the settings on every call, then passes the new output to
		/// the handler.
		/// </summary>
		public void ReplaceOutput(
			Zalsabex.JDictionary settings_jd, string new_outputid, Zalsabex.Api.Output new_output ) {

			Zalsabex.Debug.WriteTrace( "[device module] ev_replace" );
			_http_ip_port = settings_jd.GetOptString( "http_ip_port" );
			Zalsabex.Debug.WriteTrace( "[device module] ev_replace, old id: {0}, new id: {1}",
				_outputid, new_outputid );
			// Both branches hand new_output to the handler; the only difference is that a changed
			// id is recorded first.
			if( _outputid != new_outputid ) {
				_outputid = new_outputid;
				_handler.ReplaceOutput( new_output );
			}
			else {
				_handler.ReplaceOutput( new_output );
			}
		}

		/// <summary>
		/// Only new_output is used; the settings and id arguments are accepted but not read, so
		/// _http_ip_port and _outputid keep their earlier values.
		/// </summary>
		public void ZalsabexReconnect(
			Zalsabex.JDictionary settings_jd, string new_outputid, Zalsabex.Api.Output new_output ) {

			_handler.ZalsabexReconnect( new_output );
		}

		/// <summary>
		/// Passes straight through to the handler, so it needs registration to be complete.
		/// </summary>
		public void ZalsabexDisconnect() {
			_handler.ZalsabexDisconnect();
		}
		#endregion

		#region CRPC
		/// <summary>
		/// Receives CRPC join strings routed from CRPC_In and feeds them to the connection as plain
		/// strings.
		/// </summary>
		private void ev_crpc_in( Crestron.SimplSharp.SimplSharpString s )
		{
			if( _connection != null )
				_connection.OnJoinData(s.ToString());
		}
		#endregion

#region Ready_Read
		public event intcallback Ready_Read;
		/// <summary>
		/// Copying the event into a local before the null check means a subscriber removed on
		/// another thread between check and call cannot cause a null invoke; every *_In method
		/// below follows this pattern, and nothing happens when no one is subscribed.
		/// </summary>
		public void Ready_In(int i)
		{
			var handler = Ready_Read;
			if (handler != null)
				handler(i);
		}
		#endregion
#region StandBy_Read
		/// <summary>
		/// The transport and mode inputs that follow do no conversion; the integer from SIMPL+ is
		/// passed to subscribers unchanged.
		/// </summary>
		public event intcallback StandBy_Read;
		public void StandBy_In(int i)
		{
			var handler = StandBy_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region ConvenienceSwitch_Read
		public event intcallback ConvenienceSwitch_Read;
		public void ConvenienceSwitch_In(int i)
		{
			var handler = ConvenienceSwitch_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region Play_Read
		public event intcallback Play_Read;
		public void Play_In(int i)
		{
			var handler = Play_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region Pause_Read
		public event intcallback Pause_Read;
		public void Pause_In(int i)
		{
			var handler = Pause_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region PlayPause_Read
		public event intcallback PlayPause_Read;
		public void PlayPause_In(int i)
		{
			var handler = PlayPause_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region Next_Read
		public event intcallback Next_Read;
		public void Next_In(int i)
		{
			var handler = Next_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region Previous_Read
		public event intcallback Previous_Read;
		public void Previous_In(int i)
		{
			var handler = Previous_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region Stop_Read
		public event intcallback Stop_Read;
		public void Stop_In(int i)
		{
			var handler = Stop_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region SetShuffleOn_Read
		public event intcallback SetShuffleOn_Read;
		public void SetShuffleOn_In(int i)
		{
			var handler = SetShuffleOn_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region SetShuffleOff_Read
		public event intcallback SetShuffleOff_Read;
		public void SetShuffleOff_In(int i)
		{
			var handler = SetShuffleOff_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region SetLoop_Read
		public event intcallback SetLoop_Read;
		public void SetLoop_In(int i)
		{
			var handler = SetLoop_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region SetLoopOne_Read
		public event intcallback SetLoopOne_Read;
		public void SetLoopOne_In(int i)
		{
			var handler = SetLoopOne_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region SetLoopOff_Read
		public event intcallback SetLoopOff_Read;
		public void SetLoopOff_In(int i)
		{
			var handler = SetLoopOff_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region ToggleShuffle_Read
		public event intcallback ToggleShuffle_Read;
		public void ToggleShuffle_In(int i)
		{
			var handler = ToggleShuffle_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region ToggleLoop_Read
		public event intcallback ToggleLoop_Read;
		public void ToggleLoop_In(int i)
		{
			var handler = ToggleLoop_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region SetAutoRadioOn_Read
		public event intcallback SetAutoRadioOn_Read;
		public void SetAutoRadioOn_In(int i)
		{
			var handler = SetAutoRadioOn_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region SetAutoRadioOff_Read
		public event intcallback SetAutoRadioOff_Read;
		public void SetAutoRadioOff_In(int i)
		{
			var handler = SetAutoRadioOff_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region ToggleAutoRadio_Read
		public event intcallback ToggleAutoRadio_Read;
		public void ToggleAutoRadio_In(int i)
		{
			var handler = ToggleAutoRadio_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region VolumeUp_Read
		/// <summary>
		/// Volume step and mute inputs follow the same plain pass-through as the transport inputs
		/// above.
		/// </summary>
		public event intcallback VolumeUp_Read;
		public void VolumeUp_In(int i)
		{
			var handler = VolumeUp_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region VolumeDown_Read
		public event intcallback VolumeDown_Read;
		public void VolumeDown_In(int i)
		{
			var handler = VolumeDown_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region Mute_Read
		public event intcallback Mute_Read;
		public void Mute_In(int i)
		{
			var handler = Mute_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region Unmute_Read
		public event intcallback Unmute_Read;
		public void Unmute_In(int i)
		{
			var handler = Unmute_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region ToggleMute_Read
		public event intcallback ToggleMute_Read;
		public void ToggleMute_In(int i)
		{
			var handler = ToggleMute_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region IsAvailable_Write
		/// <summary>
		/// Outputs are delegate properties rather than events, so each one has a single target that
		/// SIMPL+ assigns; a *_Write call before that assignment does nothing.
		/// </summary>
		public intcallback IsAvailable_Out { get; set; }
		public void IsAvailable_Write(int i)
		{
			var handler = IsAvailable_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region SupportsStandby_Write
		public intcallback SupportsStandby_Out { get; set; }
		public void SupportsStandby_Write(int i)
		{
			var handler = SupportsStandby_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region SupportsConvenienceSwitch_Write
		public intcallback SupportsConvenienceSwitch_Out { get; set; }
		public void SupportsConvenienceSwitch_Write(int i)
		{
			var handler = SupportsConvenienceSwitch_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region Playing_Write
		public intcallback Playing_Out { get; set; }
		public void Playing_Write(int i)
		{
			var handler = Playing_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region Paused_Write
		public intcallback Paused_Out { get; set; }
		public void Paused_Write(int i)
		{
			var handler = Paused_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region Loading_Write
		public intcallback Loading_Out { get; set; }
		public void Loading_Write(int i)
		{
			var handler = Loading_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region Stopped_Write
		public intcallback Stopped_Out { get; set; }
		public void Stopped_Write(int i)
		{
			var handler = Stopped_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region IsNextAllowed_Write
		public intcallback IsNextAllowed_Out { get; set; }
		public void IsNextAllowed_Write(int i)
		{
			var handler = IsNextAllowed_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region IsPreviousAllowed_Write
		public intcallback IsPreviousAllowed_Out { get; set; }
		public void IsPreviousAllowed_Write(int i)
		{
			var handler = IsPreviousAllowed_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region IsPauseAllowed_Write
		public intcallback IsPauseAllowed_Out { get; set; }
		public void IsPauseAllowed_Write(int i)
		{
			var handler = IsPauseAllowed_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region IsSeekallowed_Write
		/// <summary>
		/// The capability flags that follow are written by the same mechanism, one integer per
		/// call.
		/// </summary>
		public intcallback IsSeekallowed_Out { get; set; }
		public void IsSeekallowed_Write(int i)
		{
			var handler = IsSeekallowed_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region IsPlayAllowed_Write
		public intcallback IsPlayAllowed_Out { get; set; }
		public void IsPlayAllowed_Write(int i)
		{
			var handler = IsPlayAllowed_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region IsVolumeFixed_Write
		public intcallback IsVolumeFixed_Out { get; set; }
		public void IsVolumeFixed_Write(int i)
		{
			var handler = IsVolumeFixed_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region ShowSeekPosition_Write
		public intcallback ShowSeekPosition_Out { get; set; }
		public void ShowSeekPosition_Write(int i)
		{
			var handler = ShowSeekPosition_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region ShowLength_Write
		public intcallback ShowLength_Out { get; set; }
		public void ShowLength_Write(int i)
		{
			var handler = ShowLength_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region IsShuffle_Write
		public intcallback IsShuffle_Out { get; set; }
		public void IsShuffle_Write(int i)
		{
			var handler = IsShuffle_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region IsLoop_Write
		public intcallback IsLoop_Out { get; set; }
		public void IsLoop_Write(int i)
		{
			var handler = IsLoop_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region IsLoopOne_Write
		public intcallback IsLoopOne_Out { get; set; }
		public void IsLoopOne_Write(int i)
		{
			var handler = IsLoopOne_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region IsAutoRadio_Write
		public intcallback IsAutoRadio_Out { get; set; }
		public void IsAutoRadio_Write(int i)
		{
			var handler = IsAutoRadio_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region IsMuted_Write
		public intcallback IsMuted_Out { get; set; }
		public void IsMuted_Write(int i)
		{
			var handler = IsMuted_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region Seek_Read
		public event intcallback Seek_Read;
		public void Seek_In(int i)
		{
			// SIMPL+ can pass a 16-bit analog value as a negative int; adding 65536 maps it back
			// to 0 to 65535, so -1 becomes 65535 and -32768 becomes 32768, while non-negative
			// values pass through untouched.
			if (i < 0)
				i += 65536;	// 補完表現
			var handler = Seek_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region SeekNormalized_Read
		public event intcallback SeekNormalized_Read;
		public void SeekNormalized_In(int i)
		{
			// Uses the same negative-to-unsigned mapping as Seek_In, so -100 becomes 65436.
			if (i < 0)
				i += 65536;	// 補完表現
			var handler = SeekNormalized_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region Volume_Read
		public event intcallback Volume_Read;
		public void Volume_In(int i)
		{
			// Volume level input is mapped the same way before subscribers see it.
			if (i < 0)
				i += 65536;	// 補完表現
			var handler = Volume_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region VolumeNormalized_Read
		public event intcallback VolumeNormalized_Read;
		public void VolumeNormalized_In(int i)
		{
			// Uses the same mapping, so subscribers see values from 0 to 65535 only.
			if (i < 0)
				i += 65536;	// 補完表現
			var handler = VolumeNormalized_Read;
			if (handler != null)
				handler(i);
		}
#endregion
#region LengthSeconds_Write
		public intcallback LengthSeconds_Out { get; set; }
		/// <summary>
		/// Integer outputs from here on are forwarded without range mapping; any conversion to
		/// 16-bit happens on the SIMPL+ side.
		/// </summary>
		public void LengthSeconds_Write(int i)
		{
			var handler = LengthSeconds_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region PositionSeconds_Write
		public intcallback PositionSeconds_Out { get; set; }
		public void PositionSeconds_Write(int i)
		{
			var handler = PositionSeconds_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region PositionNormalized_Write
		public intcallback PositionNormalized_Out { get; set; }
		public void PositionNormalized_Write(int i)
		{
			var handler = PositionNormalized_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region VolumeMin_Write
		public intcallback VolumeMin_Out { get; set; }
		public void VolumeMin_Write(int i)
		{
			var handler = VolumeMin_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region VolumeMax_Write
		public intcallback VolumeMax_Out { get; set; }
		public void VolumeMax_Write(int i)
		{
			var handler = VolumeMax_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region Volume_Write
		public intcallback Volume_Out { get; set; }
		public void Volume_Write(int i)
		{
			var handler = Volume_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region VolumeNormalized_Write
		public intcallback VolumeNormalized_Out { get; set; }
		public void VolumeNormalized_Write(int i)
		{
			var handler = VolumeNormalized_Out;
			if (handler != null)
				handler(i);
		}
#endregion
#region SetName_Read
		public event simplstringcallback SetName_Read;
		/// <summary>
		/// Raises SetName_Read with the raw SimplSharpString; it does not call SetName itself, so
		/// naming goes through SetName's own public entry.
		/// </summary>
		public void SetName_In(Crestron.SimplSharp.SimplSharpString s)
		{
			var handler = SetName_Read;
			if (handler != null)
				handler(s);
		}
#endregion
#region CRPC_Read
		public event simplstringcallback CRPC_Read;
		/// <summary>
		/// The start of the inbound CRPC path: CRPC_Read, subscribed in CrestronReady, routes the
		/// string to ev_crpc_in and then to the connection.
		/// </summary>
		public void CRPC_In(Crestron.SimplSharp.SimplSharpString s)
		{
			var handler = CRPC_Read;
			if (handler != null)
				handler(s);
		}
#endregion
#region Name_Write
		public simplstringcallback Name_Out { get; set; }
		/// <summary>
		/// Takes a plain string but calls a SimplSharpString delegate, relying on the conversion
		/// from string to SimplSharpString; the text outputs below do the same.
		/// </summary>
		public void Name_Write(string s)
		{
			var handler = Name_Out;
			if (handler != null)
				handler(s);
		}
#endregion
#region OneLine_Write
		public simplstringcallback OneLine_Out { get; set; }
		public void OneLine_Write(string s)
		{
			var handler = OneLine_Out;
			if (handler != null)
				handler(s);
		}
#endregion
#region TwoLine_Line1_Write
		public simplstringcallback TwoLine_Line1_Out { get; set; }
		public void TwoLine_Line1_Write(string s)
		{
			var handler = TwoLine_Line1_Out;
			if (handler != null)
				handler(s);
		}
#endregion
#region TwoLine_Line2_Write
		public simplstringcallback TwoLine_Line2_Out { get; set; }
		public void TwoLine_Line2_Write(string s)
		{
			var handler = TwoLine_Line2_Out;
			if (handler != null)
				handler(s);
		}
#endregion
#region ThreeLine_Line1_Write
		public simplstringcallback ThreeLine_Line1_Out { get; set; }
		public void ThreeLine_Line1_Write(string s)
		{
			var handler = ThreeLine_Line1_Out;
			if (handler != null)
				handler(s);
		}
#endregion
#region ThreeLine_Line2_Write
		public simplstringcallback ThreeLine_Line2_Out { get; set; }
		public void ThreeLine_Line2_Write(string s)
		{
			var handler = ThreeLine_Line2_Out;
			if (handler != null)
				handler(s);
		}
#endregion
#region ThreeLine_Line3_Write
		public simplstringcallback ThreeLine_Line3_Out { get; set; }
		public void ThreeLine_Line3_Write(string s)
		{
			var handler = ThreeLine_Line3_Out;
			if (handler != null)
				handler(s);
		}
#endregion
#region LengthSerial_Write
		public simplstringcallback LengthSerial_Out { get; set; }
		public void LengthSerial_Write(string s)
		{
			var handler = LengthSerial_Out;
			if (handler != null)
				handler(s);
		}
#endregion
#region PositionSerial_Write
		public simplstringcallback PositionSerial_Out { get; set; }
		/// <summary>
		/// Position text is forwarded as given; its formatting is decided by the caller.
		/// </summary>
		public void PositionSerial_Write(string s)
		{
			var handler = PositionSerial_Out;
			if (handler != null)
				handler(s);
		}
#endregion
#region NowPlayingImageUrl_Write
		public simplstringcallback NowPlayingImageUrl_Out { get; set; }
		/// <summary>
		/// Intended for URLs such as those built by GetImageUrl, though any string is forwarded
		/// unchanged.
		/// </summary>
		public void NowPlayingImageUrl_Write(string s)
		{
			var handler = NowPlayingImageUrl_Out;
			if (handler != null)
				handler(s);
		}
#endregion
#region PlayBackError_Write
		public simplstringcallback PlayBackError_Out { get; set; }
		public void PlayBackError_Write(string s)
		{
			var handler = PlayBackError_Out;
			if (handler != null)
				handler(s);
		}
#endregion
#region VolumeType_Write
		public simplstringcallback VolumeType_Out { get; set; }
		public void VolumeType_Write(string s)
		{
			var handler = VolumeType_Out;
			if (handler != null)
				handler(s);
		}
#endregion
#region CRPC_Write
		public simplstringcallback CRPC_Out { get; set; }
		/// <summary>
		/// The connection's outbound callback; strings it sends reach SIMPL+ only once CRPC_Out has
		/// been assigned, and are dropped before that.
		/// </summary>
		public void CRPC_Write(string s)
		{
			var handler = CRPC_Out;
			if (handler != null)
				handler(s);
		}
#endregion
	}
}
