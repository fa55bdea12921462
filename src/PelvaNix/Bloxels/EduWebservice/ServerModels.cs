/*
 * Defines the serializable shapes exchanged with the web service through Unity's JsonUtility,
 * whose public field names become the JSON keys. Request classes carry a static Json helper that
 * fills an instance and serializes it in one call. Response classes such as LoginResponse and
 * SecurityStatusResponse mirror server replies, several of them with a ServerError field.
 * ClassLibraryAssets returns the array that matches an asset type, HealthResponse turns its
 * version string into a comparable integer, and HomeGame compares games by subject.
 */
using System;

namespace PelvaNix.Bloxels.EduWebservice {

[Serializable]
public class Classroom : ServerModel {

	public string classname;

	public string description;

	public UserMeta[] students;

	public string status;

	public string code;

	public bool arcadeEnabled;

	/// <summary>
	/// Exposes the inherited _id under a read-only name.
	/// </summary>
	public string ServerId { get { return _id; } }

}

[Serializable]
public class ServerAvatar {

	public PelvaNix.Bloxels.DataStructures.Frame avatar;

	public static string Json(PelvaNix.Bloxels.DataStructures.Frame avatar) {
		return UnityEngine.JsonUtility.ToJson(new ServerAvatar { avatar = avatar });
    }

}

[Serializable]
public class AddFavoriteRequest {

	public string id;

	public static string Json(string id) {
		return UnityEngine.JsonUtility.ToJson(new AddFavoriteRequest { id = id });
	}

}

[Serializable]
public class ClassLibraryAssets {

	public string _id;

	public ServerDecoration[] decorations;

	public ServerCharacter[] characters;

	public ServerBackground[] backgrounds;

	public ServerGame[] games;

	/// <summary>
	/// Example: GetAssets&lt;Character, ServerCharacter&gt;() returns characters. The `as` cast
	/// yields null when the stored array is not a TServerAsset[]. Asset types other than the four
	/// listed throw NotImplementedException.
	/// </summary>
	public TServerAsset[] GetAssets<TAsset, TServerAsset>() where TAsset : PelvaNix.Bloxels.DataStructures.Asset
		where TServerAsset : ServerAsset<TAsset> {
		var assetType = typeof(TAsset);
		if (assetType == typeof(PelvaNix.Bloxels.DataStructures.Decoration)) {
			return decorations as TServerAsset[];
		}
		else if (assetType == typeof(PelvaNix.Bloxels.DataStructures.Character)) {
			return characters as TServerAsset[];
		}
		else if (assetType == typeof(PelvaNix.Bloxels.DataStructures.Background)) {
			return backgrounds as TServerAsset[];
		}
		else if (assetType == typeof(PelvaNix.Bloxels.DataStructures.Game)) {
			return games as TServerAsset[];
		}
		else {
			throw new NotImplementedException("GetAssets not implemented for " + typeof(TAsset).Name + ".");
		}
	}

}

[Serializable]
public class SaveTransactionRequest {

	public string store;

	public string transactionId;

	public string productId;

	public static string Json(string store, string transactionId, string productId) {
		return UnityEngine.JsonUtility.ToJson(new SaveTransactionRequest {
			store = store,
			transactionId = transactionId,
			productId = productId
		});
	}
}

[Serializable]
public class BindTransactionRequest {

	public string userId;

	public static string Json(string userId) {
		return UnityEngine.JsonUtility.ToJson(new BindTransactionRequest {
			userId = userId
		});
	}
}

[Serializable]
public class LoginRequest {

	public string session;

	public bool logoutOthers;

	public static string Json(string classCode, bool logoutOthers) {
		// The class code is sent under the JSON key "session".
		return UnityEngine.JsonUtility.ToJson(new LoginRequest { session = classCode, logoutOthers = logoutOthers });
	}
}

[Serializable]
public class LogoutRequest {

	public string session;

	public static string Json(string classCode) {
		return UnityEngine.JsonUtility.ToJson(new LogoutRequest { session = classCode });
	}
}

[Serializable]	
public class LoginResponse {

	public bool success;

	public SecurityInfo securityInfo;

	public ServerError serverError;

}

[Serializable]
public class LogoutResponse {

	public bool success;

	public ServerError serverError;

}	

/// <summary>
/// Plain string constants for status values; the class has no instance fields and is not
/// serialized.
/// </summary>
public class SecurityStatus {

	public const string ACTIVE = "active";

	public const string LOCKED = "locked";

	public const string OUTDATED = "outdated";

	public const string LOGGED_OUT = "loggedout";

}

[Serializable]
public class SecurityStatusResponse {

	public Platform status;

	public ServerError serverError;

	[Serializable]
	public class Platform {

		public string app;

		public string hub;
	}

}

[Serializable]
public class PasswordResetRequest {

	public string email;

	public static string Json(string email) {
		return UnityEngine.JsonUtility.ToJson(new PasswordResetRequest { email = email });
    }

}

[Serializable]
public class RegistrationRequest {

	public string username;

	public string email;
	
	public string plainPassword;

	public string activationCode;

	public string fname;

	public string lname;

	public bool ownsBoard;

	public int daysValid;

	public string platform;

	public static string Json(string username, string email, string password, string code, int daysValid) {
		// The name fields, ownsBoard and platform are fixed here no matter what the caller passes;
		// only the five parameters vary.
		return UnityEngine.JsonUtility.ToJson(new RegistrationRequest { username = username, email = email, plainPassword = password, activationCode = code, fname = "Personal", lname = "Edition", ownsBoard = true, daysValid = daysValid, platform = null });
    }

}

[Serializable]
public class HealthResponse {
	public string message;

	public string version;

	public int Version {
		get {
			// Each part takes three digits, so "1.2.3" gives 1002003 and "1.10.0" stays above
			// "1.9.9"; a missing build counts as 0, and a null or unparsable version gives 0.
			if (System.Version.TryParse(version, out System.Version value)) {
				return (value.Major * 1000 + value.Minor) * 1000 + Math.Max(value.Build, 0);
			}
			return 0;
		}
	}
}

[Serializable]
public class SecurityInfo {

	public string user;

	public string token;

	public string status;

	public string role;

}

public class GluCode : ServerModel {

	public string gluId;

	public string purchaserEmail;

	public string shopifyOrderNumber;

	public int studentCount;

	public int freeStudentCount;

	public int daysValidAfterActivation;

	public bool isTrial;

	public bool isLifetimeMembership;

}

[Serializable]
public class S3Track {

	public int id;

	public string title;

	public string bundle;

	public string hash_ios;

	public string hash_android;
	
	public string hash_webgl;
    
	public string hash_macos;
    
	/// <summary>
	/// A runtime-only flag that JsonUtility skips, so it is false on every freshly deserialized
	/// track.
	/// </summary>
	[NonSerialized]
	public bool loading = false;
}

[Serializable]
public class S3Music {
	public S3Track[] lookup;
}

[Serializable]
public class HomeGame : IEquatable<HomeGame> {
	public string id;

	public string subject;

	public string title;

	/// <summary>
	/// Filled in locally; JsonUtility neither reads these fields from JSON nor writes them.
	/// </summary>
	[NonSerialized]
	public string creator;

	[NonSerialized]
	public PelvaNix.Bloxels.DataStructures.GameMetaData gameData;

	/// <summary>
	/// Hashing and equality use only subject, so two games with different ids but the same subject
	/// count as equal in sets and dictionaries. Both methods need a non-null subject.
	/// </summary>
	public override int GetHashCode() {
		return subject.GetHashCode();
	}

	public override bool Equals(object obj) {
		if (!(obj is HomeGame))
			return false;
		return this.Equals((HomeGame)obj);
	}

	public bool Equals(HomeGame other) {
		return this.subject.Equals(other.subject);
	}

}

public sealed class Messages {
	/// <summary>
	/// Static, so one array is shared across the whole process; it stays null until something
	/// assigns it.
	/// </summary>
	public static UserMessage[] Cache;
}

}
