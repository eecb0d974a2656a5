using FSG.iOSKeychain;
using System;
using System.Linq;
using System.IO;
using SqlCipher4Unity3D;
using UnityEngine;
using System.Security.Cryptography;
using Random = System.Random;
public class SQLCipherManager : MonoBehaviour
{
    private string databaseName = "";

    public const int saltSize = 16;
    public const int hashSize = 20;
    public const int iterations = 1000;
    
    public SQLiteConnection db;

    //Find the database if it exists in the savepath, otherwise create it there...
    public  void CreateLoadDB()
    {
        // The user name is both the .db file name and the key under which its database key is
        // stored.
        databaseName = Token.cwsUser;
        string key = "";
        Debug.Log(databaseName);

        if (System.IO.File.Exists(Paths.SavePath + "/" + databaseName + ".db"))
        {
            key = LoadKey(databaseName);
            // A missing or blank key means the file can't be opened. The file is deleted and the
            // call runs once more, now taking the new-key branch because the file is gone.
            if (key.Replace(" ","") == string.Empty)//Incase the key is lost, delete the db file...
            {
                System.IO.File.Delete(Paths.SavePath + "/" + databaseName + ".db");
                CreateLoadDB();
                return;
            }
        }
        else//Else user new DB, password is hashed deviceID.
        {
            // The salt is random, so each call gives a different key. It can only be read back
            // from storage, never rebuilt from the device ID.
            key = Hashing(GetTheDeviceID());
            SaveTheKey(key);
        }

        db = new SQLiteConnection(Paths.SavePath + "/" + databaseName + ".db", key);
        //Make sure the tables are created from our models, if they don't exit, they are created, otherwise the DB is loade....
        db.CreateTable<InfoTypes>();
        db.CreateTable<IE>();
        db.CreateTable<UsersProfile>();
        db.CreateTable<Tokens>();
        db.CreateTable<Images>();
        db.CreateTable<PDFS>();
        db.CreateTable<Carts>();
        db.CreateTable<AssetBundles>();
        db.CreateTable<Steps>();
        db.CreateTable<Results>();
        db.CreateTable<Tables>();
        db.CreateTable<CodeProcedures>();
        db.CreateTable<SymptomsProcedures>();
        db.CreateTable<GoogleSavedData2>();
        db.CreateTable<Blob>();
        db.CreateTable<Range>();
        db.CreateTable<ServiceReportLibrary2>();//ECM Progress PToject
        db.CreateTable<ComparedECMReports>();//ECM
    }

    public void InsertUpdate(object obj)
    {
        // This replaces a row with the same primary key, whereas InsertNew fails on a duplicate
        // key.
        db.InsertOrReplace(obj);
    }

    public void InsertNew(object obj)
    {
        db.Insert(obj);
    }

    //Create a hash of a password then a Salt or the other way around.
    public static string Hashing(string password)
    {
        RNGCryptoServiceProvider csprng = new RNGCryptoServiceProvider();
        byte[] salt = new byte[saltSize];
        csprng.GetBytes(salt);
        var hash = CreatePbkdf2Bytes(password, salt, iterations, hashSize);
        // The result looks like "1000:" plus 24 base64 chars of salt, ":" and 28 of hash, 58 chars
        // in all. That whole string is the database key.
        return iterations + ":" + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
    }

    private static byte[] CreatePbkdf2Bytes(string password, byte[] salt, int iterations, int bytes)
    {
        var pbkdf2 = new Rfc2898DeriveBytes(password, salt) { IterationCount = iterations };
        return pbkdf2.GetBytes(bytes);
    }

    //Grab the deviceID, derpending on the platform we are on...
    private string GetTheDeviceID()
    {
        string id = "";

        if (Paths.Platform == "ios" || Paths.Platform == "win")
        {
            id = SystemInfo.deviceUniqueIdentifier;
        }
        else if (Paths.Platform == "android")
        {
            AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
            AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
            id = secure.CallStatic<string>("getString", contentResolver, "android_id");
        }

        return id;
    }

    //Save the hashed user to the keychain/keystore....
    private void SaveTheKey(string key)
    {
        // This must use the same store as LoadKey. On any other platform nothing is saved.
        if (Paths.Platform == "android" || Paths.Platform == "win")
        {
            PlayerPrefs.SetString(databaseName, key);
        }
        else if (Paths.Platform == "ios")
        {
            Keychain.SetValue(databaseName, key);
        }
    }

    private string LoadKey(string user)
    {
        string key = "";
        // Any other platform returns an empty key, which makes CreateLoadDB delete an existing
        // database file.
        if (Paths.Platform == "android" || Paths.Platform == "win")
        {
            key =PlayerPrefs.GetString(databaseName);
        }
        else if (Paths.Platform == "ios")
        {
            key = Keychain.GetValue(databaseName);
        }

        return key;
    }
}
