/*
 * Collects shared constants for the game: a server address and a path built on it, short keys for
 * published table and player variables, message command codes, saving keys, and named numbers,
 * characters and booleans. Static helpers convert between menu indices and stored values for
 * points to win, round time, game rules and game speed. Other helpers report which scene is active
 * by build index, strip special characters, and read the current Unix time in seconds or
 * milliseconds. No member holds changing state: each value is a constant, a read-only field, or is
 * computed on every access from its inputs, the clock or the active scene.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Derives from MonoBehaviour, yet every member shown is static, const or a nested type, so it is
/// reached through the type name rather than through an instance.
/// </summary>
public class CONSTS : MonoBehaviour {
    #region CONSTANTS

    #region Server Link
    /// <summary>
    /// Link_UtcTime is concatenated from serverLink at compile time, so changing serverLink changes
    /// both.
    /// </summary>
    public const string serverLink = "https://game.example/";
    public const string Link_UtcTime = serverLink + "GetUtcTime.php";
    #endregion

    #region Game Data
    /// <summary>
    /// These are .NET custom numeric formats: "000" pads to three digits, so 7 becomes "007", and
    /// "00" pads to two, so 5 becomes "05".
    /// </summary>
    public const string S_TableNumberFormat = "000";
    public const string S_GameClockNumberFormat = "00";
    public const string AdminPlayerId = "ADMIN_PLAYER_ID";
    #endregion

    #region Numbers
    /// <summary>
    /// Each name spells its value, with N marking a negative, so I_N_4 is -4 and I_270 is 270.
    /// </summary>
    public const int I_N_4 = -4;
    public const int I_N_2 = -2;
    public const int I_N_1 = -1;
    public const int I_0 = 0;
    public const int I_1 = 1;
    public const int I_2 = 2;
    public const int I_3 = 3;
    public const int I_4 = 4;
    public const int I_5 = 5;
    public const int I_6 = 6;
    public const int I_7 = 7;
    public const int I_8 = 8;
    public const int I_9 = 9;
    public const int I_10 = 10;
    public const int I_11 = 11;
    public const int I_12 = 12;
    public const int I_13 = 13;
    public const int I_14 = 14;
    public const int I_15 = 15;
    public const int I_18 = 18;
    public const int I_20 = 20;
    public const int I_24 = 24;
    public const int I_25 = 25;
    public const int I_43 = 43;
    public const int I_45 = 45;
    public const int I_50 = 50;
    public const int I_60 = 60;
    public const int I_75 = 75;
    public const int I_90 = 90;
    public const int I_100 = 100;
    public const int I_200 = 200;
    public const int I_180 = 180;
    public const int I_270 = 270;
    public const int I_300 = 300;
    public const int I_500 = 500;

    /// <summary>
    /// Float counterparts, where P stands for the decimal point, so F_0P25 is 0.25 and F_N_7 is -7.
    /// </summary>
    public const float F_N_7 = -7f;
    public const float F_N_5 = -5f;
    public const float F_N_4 = -4f;
    public const float F_N_3 = -3f;
    public const float F_N_1 = -1f;
    public const float F_0 = 0f;
    public const float F_0P1 = 0.1f;
    public const float F_0P25 = 0.25f;
    public const float F_0P5 = 0.5f;
    public const float F_0P6 = 0.6f;
    public const float F_0P8 = 0.8f;
    public const float F_1 = 1f;
    public const float F_2 = 2f;
    public const float F_3 = 3f;
    public const float F_4 = 4f;
    public const float F_5 = 5f;
    public const float F_8 = 8f;
    public const float F_10 = 10f;
    public const float F_15 = 15f;
    public const float F_20 = 20f;
    public const float F_100 = 100f;
    public const float F_200 = 200f;
    public const float F_300 = 300f;
    public const float F_1000 = 1000f;
    public const float F_3600 = 3600f;

    /// <summary>
    /// Three min/max pairs declared together; each max is at least its min (2 and 4, 3 and 7, 1.5
    /// and 4).
    /// </summary>
    public const float BotWaitTime_beforeStart_min = 2, BotWaitTime_beforeStart_max = 4, BotWaitTime_beforePlaying_min = 3, BotWaitTime_beforePlaying_max = 7, BotWaitTime_betweenPlays_min = 1.5f, BotWaitTime_betweenPlays_max = 4;
    #endregion

    #region Characters
    public const string S_0 = "0", S_1 = "1", S_2 = "2", S_3 = "3", S_4 = "4", S_5 = "5", S_Comma = ",", S_Exclamation = "!";
    public const string S_TwoDigits = "00";
    public const string S_c = "c";
    public const string S_i = "i";
    public const string S_u = "u";
    public const string S_ip = "ip";
    public const string S_Colon = ":";
    public const string S_Slash = "/";
    public const string S_Plus = "+";
    public const string S_Percent = "%";
    /// <summary>
    /// "HH" is a 24-hour hour, so five past one in the afternoon formats as "13:05".
    /// </summary>
    public const string S_ShortTimeFormat = "HH:mm";
    /// <summary>
    /// Equal to string.Empty, but as a const it can also serve as a switch case label or attribute
    /// argument.
    /// </summary>
    public const string S_Empty = "";
    public const string S_StraightSplitter = "|";
    public const string S_Server = "Server";
    public const string S_QAT = "QAT";
    public const string S_QAR = "QAR";
    public const string S_ITA = "ITA";
    public const string S_ITA_RAMADAN = "ITA-RAMADAN";
    public const string S_QAT_RAMADAN = "QAT-RAMADAN";
    public const string S_ITA_R = "ITA-R";
    public const string S_QAT_R = "QAT-R";
    public const string S_1vs1 = "1/1";
    public const string S_2vs2 = "2/2";
    public const string S_M = "M";
    public const string S_m = "m";
    public const string S_f = "f";
    public const string S_botIP = "botIP";
    public const string S_EqualSign = "=";
    public const string S_EVT_ITA = "EVT-ITA";
    public const string S_EVT_QAT = "EVT-QAT";
    #endregion

    #region Tables
    /// <summary>
    /// The ordinals 0 to 4 match the digit strings in C_GameState, so
    /// ((int)GameState.DEALING).ToString() equals C_GameState.DEALING; adding a state to one needs
    /// the same change in the other.
    /// </summary>
    public enum GameState {
        IN_TableList, STARTED, DEALING, PLAYING, FINISHED
    }
    public static class C_GameState {
        public const string IN_TableList = "0";
        public const string STARTED = "1";
        public const string DEALING = "2";
        public const string PLAYING = "3";
        public const string FINISHED = "4";
    }

    #region Game Speed
    /// <summary>
    /// Convert_GameSpeedIdxToValue and Convert_GameSpeedValueToIdx map these to and from indices 0,
    /// 1 and 2.
    /// </summary>
    public static class GamePlaySpeeds {
        public const float Low = 1f, Medium = 2f, Fast = 4f;
    }
    #endregion

    #region Table Type
    /// <summary>
    /// RAMADAN takes the value after NORMAL, which is 1, while NON sits outside at -1.
    /// </summary>
    public enum TableType {
        NON = -1,
        NORMAL = 0,
        RAMADAN
    }

    /// <summary>
    /// These are static readonly rather than const because int.ToString runs at run time; they hold
    /// "0" and "1".
    /// </summary>
    public static class TableType_S {
        public static readonly string NORMAL = ((int)TableType.NORMAL).ToString();
        public static readonly string RAMADAN = ((int)TableType.RAMADAN).ToString();
    }
    #endregion

    #region Tables PubNub
    /// <summary>
    /// The paused key takes PCPs_Value_paused_No "0" or PCPs_Value_paused_Yes "1" as text, not as a
    /// bool.
    /// </summary>
    public const string PCPs_Key_paused = "paused", PCPs_Key_pausedTime = "pausedTime";
    public const string PCPs_Value_paused_No = "0", PCPs_Value_paused_Yes = "1";
    #endregion

    #region Common PubNub Message Parameters

    public const string PCPMPs_Command = "CMD",
                        PCPMPs_Content = "C",
                        PCPMPs_DateTime = "DT";

    /// <summary>
    /// All command codes are strings, so numeric-looking ones such as "3" or "17" must be compared
    /// as text, not parsed as ints.
    /// </summary>
    public const string PCPMPs_CMD_Clear = "CMD_Clear",
                        PCPMPs_CMD_Logout = "CMD_Logout",
                        PCPMPs_CMD_AdminMsg = "CMD_AM",
                        PCPMPs_CMD_TableInvite = "CMD_TblInvite",
                        PCPMPs_CMD_OpenTbl = "CMD_OpenTbl",
                        PCPMPs_CMD_Friendship = "CMD_Fs",
                        PCPMPs_CMD_Message = "MSG",
                        PCPMPs_CMD_RefreshGame = "RG",
                        PCPMPs_GCMD_Alarm = "3",
                        PCPMPs_GCMD_OnControlled = "4",
                        PCPMPs_GCMD_OnLive = "5",
                        PCPMPs_GCMD_GameOpened = "6",
                        PCPMPs_GCMD_GameExpired = "7",
                        PCPMPs_CMD_GetNotifications = "n",
                        PCPMPs_CMD_ClubLevelUp = "17",
                        PCPMPs_CMD_ObjectiveDone = "18";
    #endregion

    #region Chat Message Parameters
    /// <summary>
    /// The three keys are built by prefixing C_Notif, giving "GC_c_notif", "I_c_notif" and
    /// "R_c_notif", so renaming C_Notif changes all three.
    /// </summary>
    public const string C_Notif = "c_notif";
    public const string C_Notif_Gen = "GC_" + C_Notif,
                        C_Notif_Invite = "I_" + C_Notif,
                        C_Notif_Request = "R_" + C_Notif;

    #endregion

    #region Web Service
    /// <summary>
    /// Fragments for appending to an existing query string: each starts with "&amp;", most end with
    /// "=" and await a value, WS_S_needNewBot carries its own value "1", and WS_S_player has
    /// neither "=" nor a value.
    /// </summary>
    public const string WS_S_myRoomName = "&myRoomName=", WS_S_player = "&player", WS_S_victoryPer = "&victoryPer=", WS_S_needNewBot = "&needBot=1", WS_S_buracoRules = "&buracoRules=";
    #endregion
    #region Phone Notification 

    public const string PNPCPs_G_OnSpectate = "0";
    #endregion

    #endregion

    #region TABLE VARIABLES KEYS

    #region Reliable Published Variables
    /// <summary>
    /// Across this file the RPKey values are all distinct and compared case-sensitively, so pairs
    /// such as "Cmd" and "CMDSender", or "D" and "DId", are separate keys; RPKey_ip has the same
    /// text as S_ip.
    /// </summary>
    public const string RPKey_GameRules = "r",
                        RPKey_GameMode = "m",
                        RPKey_PointsToWin = "p",
                        RPKey_TurnTime = "t",
                        RPKey_AvailableToJoin = "a",
                        RPKey_GameState = "gs",
                        RPKey_nPlayers = "np",
                        RPKey_PLeft = "l",
                        RPKey_PInActiveTime = "ita",
                        RPKey_eventId = "eventId",
                        RPKey_ip = "ip",
                        RPKey_victoryPer = "victoryPer";
    #endregion

    #region table info
    public const string RPKey_TableName = "n", RPKey_TableNameServer = "nServer", RPKey_WNRs = "WNRs";
    #endregion

    #region Volatile Published Variables

    /// <summary>
    /// One statement declares mixed strings: labels containing spaces such as "Global Chat", admin
    /// command codes starting "CMD_", and further RPKey, PPKey and PPEKey names.
    /// </summary>
    public const string AIH_Messages = "Messages"
                        , AIH_Global = "Global Chat"
                        , AIH_Gameplay = "Gameplay"
                        , AIH_tableListIphonex = "Table iPhoneX"
                        , BL_Sit = "sit"
                        , BL_NotSit = "not sit"
                        , BL_U_B_1_P = "U_B_1_P"
                        , ADMIN_CMD_VU = "CMD_VersionUpdate"
                        , ADMIN_CMD_TL_PM = "CMD_TL_PM"
                        , ADMIN_CMD_TL_NAME = "CMD_TL_NAME"
                        , ADMIN_CMD_CLOSEDLOBBIES = "CMD_CLOSEDLOBBIES"
                        , RPKey_Deck = "D",
                        RPKey_Pot = "Pt",
                        RPKey_Garbage = "G",
                        RPKey_PlayerInTurn = "PNT",
                        RPKey_PlayerHand = "PH",
                        RPKey_DealerId = "DId",
                        RPKey_PlayerHandInMiddle = "PHM",
                        RPKey_RunSide = "RS",
                        RPKey_CardDrawn = "CD",
                        RPKey_Command = "Cmd",
                        RPKey_Content = "Cnt",
                        RPKey_roomIdServer = "roomIdServer",
                        RPKey_StateChangedTime = "SCT",
                        RPKey_TablePswrd = "ps",
                        RPKey_Spectators = "ss",
                        RPKey_ChatOn = "co",
                        RPKey_TableType = "tt",
                        RPKey_Reserved = "rsvd",
                        RPKey_TableDBID = "dbTid",
                        RPKey_PlayerAlarm = "pa",
                        PPKey_JoinCount = "pjc",
                        PPKey_Observers = "pOs",
                        RPKey_Direct = "dct",
                        RPKey_Makart = "mkrt",
                        RPKey_cardDeck = "crdDck",
                        RPKey_card = "crd",
                        RPKey_nStartedMatches = "nsm",
                        RPKey_nMatches = "nms",
                        RPKey_nBots = "nbs",
                        RPKey_Dealing = "Ding",
                        RPKey_CommandSender = "CMDSender",
                        RPKey_LastCardFromGarbage = "LCG",
                        RPKey_LastRoundScore = "LRS",
                        RPKey_RoundOver = "RO",
                        RPKey_PotTaken = "PTT",
                        RPKey_PotTakenBy = "PTTB",
                        RPKey_LastDiscardTime = "LDT",
                        RPKey_ForceHideCards = "FHC",
                        PPKey_Status = "s",
                        PPEKey_dbv = "dbv1";

    #endregion

    #region Saving Keys
    /// <summary>
    /// A changed key no longer matches values saved under the old one.
    /// </summary>
    public const string GenS_S = "GenS_S", GenS_Dim = "GenS_Dim", GenS_MS = "GenS_MS", GenS_GS = "GenS_GS", GenS_T = "GenS_T", GenS_L = "GenS_L", CRTBL_CardFont = "CRTBL_CF", CRTBL_CardBack = "CRTBL_CB";
    /// <summary>
    /// string.Format(SL_avatars, id) replaces {0} with the id to give the path of that avatar's
    /// .jpg image.
    /// </summary>
    public const string SL_avatars = "https://game.example/avatars/avatars/{0}.jpg";
    #endregion

    #region Values
    /// <summary>
    /// Stored as the strings "0" and "1", not as ints.
    /// </summary>
    public const string RPValue_Ranked = "0", RPValue_Friendly = "1";
    #endregion

    #endregion

    #region Characters
    /// <summary>
    /// The char forms suit string.Split, and C_StraightSplitter matches the string
    /// S_StraightSplitter.
    /// </summary>
    public const char C_Space = ' ', C_Colon = ':', C_Simicolon = ';', C_StraightSplitter = '|', C_Comma = ',';
    #endregion

    #region Booleans
    public const bool TRUE = true, FALSE = false;
    #endregion

    #region Animations
    public const string Anim_ScaleUp = "ScaleUp", Anim_ScaleDown = "ScaleDown";
    #endregion

    #region Strings
    /// <summary>
    /// Marker strings whose exact text matters to any comparison against them, so they must not be
    /// reformatted.
    /// </summary>
    public const string sendInvite = "->*@*invReq*@*<-";
    public const string sendResponse = "->*@*invResp*@*<-";
    public const string sendMsgDelCmd = "->*@*msgDel*@*<-";
    public const string friendrequest_Unique_Code = "FR_IN_";
    public const string friend_request_received_Code = "receivedfr_fromrequestee";
    public const string friend_request_sent_Code = "sentfr_toplayer";
    public const string accept_friend_request_code = "accept_friend_request";
    public const string decline_friend_request_code = "decline_friend_request";
    public const string friend_Confirmed = "Accepted";
    public const string autoaddfriendMessage = "autoaddfriendMessage";
    public const string resendFriendRequest = "resendFriendRequest";
    public const string checkReceivedRequest = "checkReceivedRequest";
    public const string cancel_friend_request_code = "cancel_friend_request";
    public const string AddFriend = "AddFriend";
    public const string FriendRequestSent = "FriendRequestSent";
    public const string _SendMessage = "SendMessage";
    public const string RemoveFriend = "RemoveFriend";
    public const string Respond = "Respond";
    public const string BlockPlayer = "BlockPlayer";
    public const string UnBlockPlayer = "UnBlockPlayer";
    public const string ReportPlayer = "ReportPlayer";
    public const string ClubInfo = "ClubInfo";
    public const string ClubSendJoin = "ClubSendJoin";
    public const string ClubRemove = "ClubRemove";
    public const string GlobalChat = "GlobalChat";
    public const string PrivateChat = "PrivateChat";
    public const string GameChat = "GameChat";
    #endregion

    #region Numbers
    public const int I_31 = 31;
    public const int I_44 = 44;
    /// <summary>
    /// R_PlayersCount is 10.
    /// </summary>
    public const int R_PlayersCount = 10;
    #endregion

    #region Types
    /// <summary>
    /// Small int codes, with each line numbering its codes from 0 upward.
    /// </summary>
    public const int ClubNotif_General = 0, ClubNotif_Invite = 1, ClubNotif_Request = 2;
    public const int NotifType_Message = 0, NotifType_Club = 1;
    public const int ClubType_Leader = 0, ClubType_Member = 1;
    public const int StatusType_Friend = 0, StatusType_ClubMember = 1;
    public const int StatsType_Self = 0, StatsType_Other = 1;
    #endregion

    #endregion

    #region FUNCTIONS

    /// <summary>
    /// Build indices 0 and 1 follow the scene order in the build settings, so reordering the scenes
    /// changes what these report.
    /// </summary>
    public static bool _IsInScene_Splash {
        get { return SceneManager.GetActiveScene().buildIndex == 0; }
    }
    public static bool _IsInScene_Main {
        get { return SceneManager.GetActiveScene().buildIndex == 1; }
    }

    /// <summary>
    /// Este método remove os special characters de uma string.
    /// </summary>
    /// <param name="str">String para remover o special characters</param>
    /// <returns>Retorna uma strig sem special characters</returns>
    public static string RemoveSpecialCharacters(string str) {
        // Keeps only ASCII letters, digits and spaces, so "Olá, Mundo!" becomes "Ol Mundo";
        // accented letters are dropped, not converted. A null input makes Regex.Replace throw
        // ArgumentNullException.
        return System.Text.RegularExpressions.Regex.Replace(str, "[^a-zA-Z0-9 ]+", string.Empty, System.Text.RegularExpressions.RegexOptions.Compiled);
    }

    /// <summary>
    /// Under rule 0, id 2 gives 2000, id 3 gives int.MinValue, and any other id, including 0 and 1,
    /// gives 1505. Under rule 1, ids 1, 2 and 3 give 1505, 2005 and int.MinValue, and any other id
    /// gives 1005. Any other GameRules jumps to case 0.
    /// </summary>
    public static int PointsToWinIndexToValue(int id, int GameRules) {
        switch (GameRules) {
            case 0:
                switch (id) {
                    default:
                        return 1505;
                    case 2:
                        return 2000;
                    case 3:
                        return int.MinValue;
                }
            case 1:
                switch (id) {
                    case 0:
                    default:
                        return 1005;
                    case 1:
                        return 1505;
                    case 2:
                        return 2005;
                    case 3:
                        return int.MinValue;
                }
            default:
                goto case 0;
        }
    }

    /// <summary>
    /// Reverses the mapping above, with unknown values falling back to 1 under rule 0 and 0 under
    /// rule 1. Under rule 0 index 0 gives 1505, which maps back to 1, so that index does not
    /// round-trip.
    /// </summary>
    public static int PointsToWinValueToIndex(int value, int GameRules) {
        switch (GameRules) {
            case 0:
                switch (value) {
                    case 1505:
                    default:
                        return 1;
                    case 2000:
                        return 2;
                    case int.MinValue:
                        return 3;
                }
            case 1:
                switch (value) {
                    case 1005:
                    default:
                        return 0;
                    case 1505:
                        return 1;
                    case 2005:
                        return 2;
                    case int.MinValue:
                        return 3;
                }
            default:
                goto case 0;
        }
    }

    /// <summary>
    /// "60" and any unknown text give "0", "45" gives "1" and "30" gives "2"; RoundTimeToString
    /// reverses this, so indices 0 to 2 round-trip.
    /// </summary>
    public static string RoundTimeToIndex(string value) {
        switch (value) {
            case "60":
            default:
                return "0";
            case "45":
                return "1";
            case "30":
                return "2";
        }
    }

    /// <summary>
    /// Any index other than 1 or 2 gives "60".
    /// </summary>
    public static string RoundTimeToString(int value) {
        switch (value) {
            case 0:
            default:
                return "60";
            case 1:
                return "45";
            case 2:
                return "30";
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so "Italian" gives 1 and everything else, including
    /// "italian" or null, gives 0.
    /// </summary>
    public static int GameRuleToInt(string value) {
        switch (value) {
            case "Qatari":
            default:
                return 0;
            case "Italian":
                return 1;
        }
    }

    /// <summary>
    /// Index 0 gives 1, index 2 gives 4, and any other index gives the Medium value 2.
    /// </summary>
    public static float Convert_GameSpeedIdxToValue(int idx) {
        switch (idx) {
            case 0:
                return GamePlaySpeeds.Low;
            default:
                return GamePlaySpeeds.Medium;
            case 2:
                return GamePlaySpeeds.Fast;
        }
    }

    /// <summary>
    /// Exact float comparison works here because callers pass back the same constants; any value
    /// other than 1 or 4, such as 3, gives index 1.
    /// </summary>
    public static int Convert_GameSpeedValueToIdx(float value) {
        if (value == GamePlaySpeeds.Low) {
            return 0;
        } else if (value == GamePlaySpeeds.Fast) {
            return 2;
        }
        return 1;
    }

    /// <summary>
    /// Formats the double with the current culture, so the text may contain a fractional part and a
    /// culture-specific decimal separator.
    /// </summary>
    public static string _S_UTCTime { get { return _D_UTCTime_Mils.ToString(); } }
    /// <summary>
    /// Milliseconds since the Unix epoch, kept as a double, so the fraction of a millisecond is
    /// preserved.
    /// </summary>
    public static double _D_UTCTime_Mils {
        get {
            return DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
    /// <summary>
    /// The cast truncates toward zero, so 1.9 seconds after the epoch gives 1. Each property reads
    /// the clock separately, so two of them read one after another can differ by the time between
    /// the reads.
    /// </summary>
    public static long _L_UTCTime_Ss {
        get {
            return (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
    /// <summary>
    /// Truncates like the seconds version, so 1.9 seconds after the epoch gives 1900.
    /// </summary>
    public static long _L_UTCTime_Mils {
        get {
            return (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
    #endregion
}
