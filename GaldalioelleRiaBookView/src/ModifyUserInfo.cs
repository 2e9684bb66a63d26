/*
 * Plain data holders for requests and replies. Each request pairs an Action string with a Data
 * object carrying URLs or a check code. Each reply pairs a status string with data holding Flag
 * and Message. None of these types has behaviour beyond storing values.
 */
namespace Galdalio.elleRia.BookView {
	public class ModifyUserInfoAction {
		public ModifyUserInfoData Data;
		private string _Action;
		public string Action {
			get => _Action;
			set => _Action = value;
		}
	}
	public class ModifyUserInfoData {
		private string _Url;
		private string _RefreshUrl;
		public string Url {
			get => _Url;
			set => _Url = value;
		}
		public string RefreshUrl {
			get => _RefreshUrl;
			set => _RefreshUrl = value;
		}
	}
	/// <summary>
	/// Result holds the reply status, and Data holds its Flag and Message.
	/// </summary>
	public class ModifyUserInfoResult {
		public ModifyUserInfoResultData Data;
		private string _Result;
		public string Result {
			get => _Result;
			set => _Result = value;
		}
	}
	public class ModifyUserInfoResultData {
		private string _Flag;
		private string _Message;
		public string Flag {
			get => _Flag;
			set => _Flag = value;
		}
		public string Message {
			get => _Message;
			set => _Message = value;
		}
	}
	/// <summary>
	/// Reuses ModifyUserInfoData, so it carries the same Url and RefreshUrl pair as
	/// ModifyUserInfoAction.
	/// </summary>
	public class ChangePwdAction {
		public ModifyUserInfoData Data;
		private string _Action;
		public string Action {
			get => _Action;
			set => _Action = value;
		}
	}
	public class CheckCodeAction {
		public CheckCodeInfoData Data;
		private string _Action;
		public string Action {
			get => _Action;
			set => _Action = value;
		}
	}
	public class CheckCodeInfoData {
		private string _CheckCode;
		private string _Url;
		public string CheckCode {
			get => _CheckCode;
			set => _CheckCode = value;
		}
		public string Url {
			get => _Url;
			set => _Url = value;
		}
	}
	/// <summary>
	/// Unlike ModifyUserInfoResult, its status string is named Action, and its data returns a
	/// CheckCode alongside Flag and Message.
	/// </summary>
	public class CheckCodeResult {
		public CheckCodeResultData Data;
		private string _Action;
		public string Action {
			get => _Action;
			set => _Action = value;
		}
	}
	public class CheckCodeResultData {
		private string _Flag;
		private string _Message;
		private string _CheckCode;
		public string Flag {
			get => _Flag;
			set => _Flag = value;
		}
		public string Message {
			get => _Message;
			set => _Message = value;
		}
		public string CheckCode {
			get => _CheckCode;
			set => _CheckCode = value;
		}
	}
	/// <summary>
	/// Request carrying only a Url in its data.
	/// </summary>
	public class HssCollectAction {
		public HssCollectData Data;
		private string _Action;
		public string Action {
			get => _Action;
			set => _Action = value;
		}
	}
	public class HssCollectData {
		private string _Url;
		public string Url {
			get => _Url;
			set => _Url = value;
		}
	}
	/// <summary>
	/// Wraps a single string, under the lower-case property name collectInfo.
	/// </summary>
	public class CollectInfo {
		private string _collectInfo;
		public string collectInfo {
			get => _collectInfo;
			set => _collectInfo = value;
		}
	}
}
