/*
 * Row types for the local SQLite store, one class per table, each keyed by the string column
 * marked [PrimaryKey]. [Preserve] keeps Unity's code stripping from removing them. InfoTypes holds
 * the document texts for one SN, and SetValue and GetValue reach them through a type string. The
 * smaller classes each pair an ID with one string value.
 */
using System.Security.Cryptography;
using UnityEngine;
using SQLite.Attribute;
using UnityEngine.Scripting;
using UnityEngine.Networking;

#pragma warning disable 0219

[Preserve]
public class InfoTypes
{
	/// <summary>
	/// Key column, so each row holds the documents of one SN.
	/// </summary>
	[PrimaryKey]
	public string SN { get; set; }

	public string Troubleshooting { get; set; }
	//specs

	public string Specifications { get; set; }
	//system ops
	public string SystemOperations { get; set; }

	//Omm
	public string OMM { get; set; }
	//test and adjust

	public string TestAndAdjust { get; set; }

	//schem
	public string Schematics { get; set; }



	//list of codes

	public string CodesList { get; set; }

	//list of symptoms

	public string SymptomsList { get; set; }

	/// <summary>
	/// Source, CodesList and SymptomsList have no case in SetValue, GetValue or GetSize, so they
	/// are set and read only through their properties.
	/// </summary>
	public string Source { get; set; }

	//D&A
	public string DandA { get; set; }



	/// <summary>
	/// Writes value into the column named by type, and always overwrites SN first, even when type
	/// matches no case. For example, SetValue("X1", "Foo", "v") changes only SN. The key "D&amp;A"
	/// maps to the DandA property.
	/// </summary>
	public void SetValue(string sn, string type, string value)
	{
		SN = sn;
		switch (type)
		{
			case "Troubleshooting":
				Troubleshooting = value;
				break;
			case "Specifications":
				Specifications = value;
				break;
			case "SystemOperations":
				SystemOperations = value;
				break;
			case "OMM":
				OMM = value;
				break;
			case "TestAndAdjust":
				TestAndAdjust = value;
				break;
			case "Schematics":
				Schematics = value;
				break;
			case "D&A":
				DandA = value;
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Uses the same type keys as SetValue and depends only on type, since sn is not read. The
	/// result comes from whatever this object holds, and an unknown type gives null.
	/// </summary>
	public string GetValue(string sn, string type)
	{
		switch (type)
		{
			case "Troubleshooting":
				return Troubleshooting;
			case "Specifications":
				return Specifications;
			case "SystemOperations":
				return SystemOperations;
			case "OMM":
				return OMM;
			case "TestAndAdjust":
				return TestAndAdjust;
			case "Schematics":
				return Schematics;
			case "D&A":
				return DandA;
			default:
				return null;
		}


	}

	/// <summary>
	/// Concatenates the seven document columns that are not null and returns the character count of
	/// the result. For example, Troubleshooting "abc" and Schematics "de" with the rest null give
	/// 5. An object whose columns are all null gives 0.
	/// </summary>
	public long GetSize()
	{
		string documentsToSend = "";
		if (Troubleshooting != null)
			documentsToSend = Troubleshooting;
		if (Specifications != null)
			documentsToSend += Specifications;
		if (SystemOperations != null)
			documentsToSend += SystemOperations;
		if (OMM != null)
			documentsToSend += OMM;
		if (TestAndAdjust != null)
			documentsToSend += TestAndAdjust;
		if (Schematics != null)
			documentsToSend += Schematics;
		if (DandA != null)
			documentsToSend += DandA;

		return documentsToSend.Length;
	}
}

[Preserve]
public class IE
{
	[PrimaryKey]
	public string ieNumber { get; set; }
	public string ieContent { get; set; }

	/// <summary>
	/// Makes an IE print as its content.
	/// </summary>
	public override string ToString()
	{
		return ieContent;
	}
}

[Preserve]
public class UsersProfile
{
	[PrimaryKey]
	public string CWSuser { get; set; }
	public string machines { get; set; }
	public string settings { get; set; }

	/// <summary>
	/// Returns machines when set, otherwise settings, so settings shows only when machines is null.
	/// Both null gives null.
	/// </summary>
	public override string ToString()
	{
		if (machines != null)
			return machines;
		if (settings != null)
			return settings;

		return null;
	}
}

[Preserve]
public class Tokens
{
	[PrimaryKey]
	public string CWSuser { get; set; }
	public string token { get; set; }
	public string refreshToken { get; set; }
	public string cookies { get; set; }

	/// <summary>
	/// Same priority order: token, then refreshToken, then cookies, else null.
	/// </summary>
	public override string ToString()
	{
		if (token != null)
			return token;
		if (refreshToken != null)
			return refreshToken;
		if (cookies != null)
			return cookies;

		return null;
	}
}

[Preserve]
public class CodeProcedures
{
	[PrimaryKey]
	public string ID { get; set; }
	public string procedure { get; set; }

	/// <summary>
	/// Sets the key and the value together, while GetValue returns only the value. Steps, Results,
	/// Tables and SymptomsProcedures follow the same pattern.
	/// </summary>
	public void SetValue(string id, string value)
	{
		ID = id;
		procedure = value;
	}

	public string GetValue()
	{
		return procedure;
	}
}

[Preserve]
public class SymptomsProcedures
{
	[PrimaryKey]
	public string ID { get; set; }
	public string symptom { get; set; }

	public void SetValue(string id, string value)
	{
		ID = id;
		symptom = value;
	}

	public string GetValue()
	{
		return symptom;
	}
}

[Preserve]
public class Steps
{
	[PrimaryKey]
	public string ID { get; set; }
	public string step { get; set; }

	public void SetValue(string id, string value)
	{
		ID = id;
		step = value;
	}

	public string GetValue()
	{
		return step;
	}
}

[Preserve]
public class Results
{
	[PrimaryKey]
	public string ID { get; set; }
	public string Result { get; set; }

	public void SetValue(string id, string value)
	{
		ID = id;
		Result = value;
	}

	public string GetValue()
	{
		return Result;
	}
}

[Preserve]
public class Tables
{
	[PrimaryKey]
	public string ID { get; set; }
	public string table { get; set; }

	public void SetValue(string id, string value)
	{
		ID = id;
		table = value;
	}

	public string GetValue()
	{
		return table;
	}
}
