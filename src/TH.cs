/*
 * Holds the string keys for this plugin's translations and supplies the resource source they are
 * read from. The constants are plain strings handed to localisation calls, as the shortcut
 * messages do with TH.Localise(Name). The Provider override points the inherited translator at the
 * Resources class through a ResxTranslationProvider.
 */
using System.Resources;
using WELNEVEL.SystemEx.Localization;

namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
	/// <summary>
	/// Translation helper
	/// </summary>
	public class TH : ATranslator<TH>
	{


		/// <summary>
		/// Each value is public const, so it is copied into every assembly that uses it, and
		/// changing a value means rebuilding those callers as well.
		/// </summary>
		public const string TITLE = "title";
		
		/// <summary>
		/// Most keys here and below come in pairs, such as a P_ key with a PD_ key, a C_ key with a
		/// T_ key, or an L_ key with a TT_ key; add or rename both entries of a pair together.
		/// </summary>
		public const string P_MIN_ARRIVAL_PROXIMITY = "P_MIN_ARRIVAL_PROXIMITY";
		public const string PD_MIN_ARRIVAL_PROXIMITY = "PD_MIN_ARRIVAL_PROXIMITY";
		public const string P_ARRIVAL_NOTIF_SOUND = "P_ARRIVAL_NOTIF_SOUND";
		public const string PD_ARRIVAL_NOTIF_SOUND = "PD_ARRIVAL_NOTIF_SOUND";
		
		public const string SPEED = "speed";
		
		/// <summary>
		/// Singular and plural are separate keys, so the caller has to choose which one to look up.
		/// </summary>
		public const string DAY = "day";
		public const string DAYS = "days";
		
		public const string T_MOB = "t_mob";
		public const string L_MOB = "l_mob";
		
		public const string T_NAVIGATION_WINDOW = "t_navigation_window";
		
		public const string L_NAVIG_WINDOW = "L_NAVIG_WINDOW";
		public const string TT_NAVIG_WINDOW = "TT_NAVIG_WINDOW";
		
		public const string L_ROUTE = "L_ROUTE";
		public const string TT_ROUTE_NAVIG = "TT_ROUTE_NAVIG";
		
		public const string L_POI = "L_POI";
		public const string TT_POI_NAVIG = "TT_POI_NAVIG";
		
		public const string L_ZOOM = "L_ZOOM";
		public const string TT_ZOOM_NAVIG = "TT_ZOOM_NAVIG";
		
		public const string L_REVERSE = "L_REVERSE";
		public const string TT_REVERSE = "TT_REVERSE";

		public const string L_ARRIVAL = "L_ARRIVAL";
		public const string TT_ARRIVAL = "TT_ARRIVAL";
		
		public const string TT_ARRIVE_ASK = "TT_ARRIVE_ASK";
		public const string TT_ARRIVE_FLASH = "TT_ARRIVE_FLASH";
		public const string TT_ARRIVE_SOUND = "TT_ARRIVE_SOUND";
		
		/// <summary>
		/// These three values keep the mixed case of their constant names, unlike the all-upper TT_
		/// values just above them.
		/// </summary>
		public const string TT_FixRngValue = "TT_FixRngValue";
		public const string TT_NotifyArr = "TT_NotifyArr";
		public const string TT_ProximArr = "TT_ProximArr";
		
		/// <summary>
		/// Code passes the value, not the constant's name, so the value exactly as written,
		/// lowercase here, is what has to exist among the resource entries.
		/// </summary>
		public const string C_EMERGENCY = "c_emergency";
		public const string C_NAVIGATION = "c_navigation";
		public const string C_CURRENT_WPT_INDEX_FORMATED = "c_current_wpt_index_formated";
		
		public const string C_SELECT_ROUTE = "c_select_route";
		public const string T_SELECT_ROUTE = "t_select_route";
		
		public const string C_SELECT_POI = "c_select_poi";
		public const string T_SELECT_POI = "t_select_poi";
		
		public const string C_STOP = "c_stop";
		public const string T_STOP = "t_stop";
		
		public const string C_SET_GOAL = "c_set_goal";
		public const string T_SET_GOAL = "t_set_goal";
		
		public const string C_ZOOM = "c_zoom";
		public const string T_ZOOM = "t_zoom";
		
		public const string C_DETAILS = "c_details";
		public const string C_NAME = "c_name";
		public const string C_DISTANCE = "c_distance";
		public const string C_BEARING = "c_bearing";
		public const string C_STATE = "c_state";
		public const string T_STATE = "t_state";
		public const string C_ACCEPTED_AT = "c_accepted_at";
		public const string C_CROSS_TRACK_ERROR = "c_cross_track_error";
		public const string T_CROSS_TRACK_ERROR = "t_cross_track_error";
		
		public const string C_TIME_TO_GO = "c_time_to_go";
		public const string T_TIME_TO_GO = "t_time_to_go";
		
		public const string C_DISTANCE_TO_NEXT_POINT = "c_distance_to_next_point";
		public const string T_DISTANCE_TO_NEXT_POINT = "t_distance_to_next_point";
		
		public const string C_BEARING_TO_NEXT_POINT = "c_bearing_to_next_point";
		public const string T_BEARING_TO_NEXT_POINT = "t_bearing_to_next_point";
		public const string TT_BEARING_TO_NEXT_POINT = "tt_bearing_to_next_point";
		
		public const string C_DISTANCE_TO_GO = "c_distance_to_go";
		public const string T_DISTANCE_TO_GO = "t_distance_to_go";
		
		public const string C_TOWARDS_POI = "c_towards_poi";
		public const string T_TOWARDS_POI = "t_towards_poi";
		
		public const string C_ACCEPT = "c_accept";
		public const string C_GOAL_REACHED = "c_goal_reached";
		public const string C_MOVE_TO_NEXT = "c_move_to_next";
		public const string C_MOVE_TO_PREV = "c_move_to_prev";		

		public const string C_ARRIVAL_TO = "c_arrival_to";
		
		public const string C_SELECT_POI_TITLE = "c_select_poi_title";
		public const string C_SEARCH = "c_search";
		public const string C_SELECT = "c_select";
		public const string C_CANCEL = "c_cancel";
		public const string C_DESCRIPTION = "c_description";
		public const string C_NO_DESCRIPTION = "c_no_description";
		
		public const string C_SELECT_ROUTE_TITLE = "c_select_route_title";
		public const string C_ID = "c_id";
		
		public const string C_ALERT_TITLE = "c_alert_title";
		public const string C_ALERT_YES = "c_alert_yes";
		public const string C_ALERT_NO = "c_alert_no";
		public const string T_ALERT_NO = "t_alert_no";

		public const string T_COORD = "t_coord";
		
		/// <summary>
		/// Unlike every other value here, this one ends in an underscore and matches no other key
		/// in this class as a whole.
		/// </summary>
		public const string T_NAVI_STATE = "NAVI_STATE_";
		
		public const string C_NO_NAVIGATION_ACTIVE = "C_NO_NAVIGATION_ACTIVE";
		
		public const string C_NEXT_WPT_NAME = "C_NEXT_WPT_NAME"; 
		
		/// <summary>
		/// This value and the two after it use mixed case, unlike the all-upper or all-lower values
		/// around them.
		/// </summary>
		public const string H_NAVIGATE_TO = "H_NavigateTo";
		public const string TT_NAVIGATE_TO_WPT = "TT_NavigateToWpt";
		public const string TT_NAVIGATE_TO_LEG = "TT_NavigateToLeg";
		public const string T_ROUTE_CHANGE = "T_ROUTE_CHANGE";

        public const string GR_H_CTIME = "gr_h_ctime"; 

		/// <summary>
		/// Builds a new ResxTranslationProvider on every read rather than caching one;
		/// typeof(Resources) names the resource class it reads from.
		/// </summary>
		public override ITranslationProvider Provider
		{
			get
			{
				return new ResxTranslationProvider(
					typeof(Resources));
			}
		}
	
	}
}
