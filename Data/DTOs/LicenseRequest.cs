/*
 * Body of the licence check, which TryCheckLicense serializes to JSON. Fields come in groups:
 * back-office, restaurant, group, terminal and plugin data, plus extras. Each Add method sets one
 * group and returns this same instance, so a request is built by chaining calls in any order, e.g.
 * new LicenseRequest().AddRmsInfo(...).AddPluginInfo(...).
 */
using System;
using System.Collections.Generic;

namespace Data.DTOs
{
	/// <summary>
	/// Запрос проверки лицензии; заполняется цепочкой методов Add…
	/// </summary>
	public class LicenseRequest
	{
		/// <summary>
		/// CrmId is the one nullable number. The Guid, int and bool fields of a group that was
		/// never added still go into the JSON with their default values.
		/// </summary>
		public int? CrmId { get; set; }
		public string IikoUid { get; set; }
		public string IikoVersion { get; set; }
		public string CompanyName { get; set; }
		public string DealerName { get; set; }
		public string Hwid { get; set; }

		public Guid RestaurantId { get; set; }
		public string RestaurantName { get; set; }
		public string DepartmentCode { get; set; }
		public string LegalName { get; set; }
		public string Currency { get; set; }
		public string ServerUrl { get; set; }

		public Guid GroupId { get; set; }
		public string GroupName { get; set; }
		public string GroupServiceMode { get; set; }

		public Guid TerminalId { get; set; }
		public string TerminalName { get; set; }
		public bool IsMainTerminal { get; set; }
		public string CultureName { get; set; }

		public string PluginName { get; set; }
		public int PluginLicenseId { get; set; }
		public string SdkVersion { get; set; }
		public string MainPluginVersion { get; set; }
		public string UpdaterVersion { get; set; }
		public string InstanceVersion { get; set; }

		public Dictionary<string, object> AdditionalInfo { get; set; }
		public List<Guid> UsersAssotiations { get; set; }

		/// <summary>
		/// Each Add method replaces its whole group, so calling it twice keeps only the values of
		/// the last call.
		/// </summary>
		public LicenseRequest AddRmsInfo(int? crmId, string iikoUid, string iikoVersion, string companyName, string dealerName, string hwid)
		{
			CrmId = crmId;
			IikoUid = iikoUid;
			IikoVersion = iikoVersion;
			CompanyName = companyName;
			DealerName = dealerName;
			Hwid = hwid;
			return this;
		}

		public LicenseRequest AddRestourantInfo(Guid restaurantId, string restaurantName, string departmentCode, string legalName, string currency, string serverUrl)
		{
			RestaurantId = restaurantId;
			RestaurantName = restaurantName;
			DepartmentCode = departmentCode;
			LegalName = legalName;
			Currency = currency;
			ServerUrl = serverUrl;
			return this;
		}

		public LicenseRequest AddGroupInfo(Guid groupId, string groupName, string groupServiceMode)
		{
			GroupId = groupId;
			GroupName = groupName;
			GroupServiceMode = groupServiceMode;
			return this;
		}

		public LicenseRequest AddTerminalInfo(Guid terminalId, string terminalName, bool isMainTerminal, string cultureName)
		{
			TerminalId = terminalId;
			TerminalName = terminalName;
			IsMainTerminal = isMainTerminal;
			CultureName = cultureName;
			return this;
		}

		public LicenseRequest AddPluginInfo(string pluginName, int pluginLicenseId, string sdkVersion, string mainPluginVersion, string updaterVersion, string instanceVersion)
		{
			PluginName = pluginName;
			PluginLicenseId = pluginLicenseId;
			SdkVersion = sdkVersion;
			MainPluginVersion = mainPluginVersion;
			UpdaterVersion = updaterVersion;
			InstanceVersion = instanceVersion;
			return this;
		}

		/// <summary>
		/// The dictionary is stored by reference, so changes the caller makes to it later still
		/// show when the request is serialized.
		/// </summary>
		public LicenseRequest AddAdditionalInfo(Dictionary<string, object> additionalInfo)
		{
			AdditionalInfo = additionalInfo;
			return this;
		}

		/// <summary>
		/// As with AddAdditionalInfo, the caller's list itself is kept.
		/// </summary>
		public LicenseRequest AddUsersAssotiations(List<Guid> usersAssotiations)
		{
			UsersAssotiations = usersAssotiations;
			return this;
		}
	}
}
