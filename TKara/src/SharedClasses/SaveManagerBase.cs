using System;
using System.IO;
using SharedClasses;
using Microsoft.Xna.Framework.Media;

#if !(ANDROID || IOS || WINRT)
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
#endif
#if ANDROID
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Xamarin;
using Android.Views;
using Java.Util;
#endif
namespace SharedClasses
{
    public abstract class SaveManagerBase
    {
        public bool SettingsLoaded = false;
        public bool UserDataLoaded = false;
        protected uint firstVersionWithBaseVersion = 0;

        protected abstract int saveFileVersion { get ;}
        public const int saveFileVersion_systemsettings = 2000;
        protected string savePath = "";

        public int loadedFileVersion = 1000;
        public int loadedRoamingFileVersion = 1000;
        private uint saveFileBaseVersion = 1050u;
        public uint loadedFileBaseVersion = 1000u;
        public int loadedFileVersion_systemsettings = 1000;

        protected bool supportsRoamingSettings = false;

        private void ReadRequiredValues(BinaryReader reader)
        {
            if (loadedFileBaseVersion > 1000)
            {
                offlineUserFile_hasData = reader.ReadBoolean();
                offlineUserFile_lastUpdated = reader.ReadInt64();
                hasEverBeenSignedIn = reader.ReadBoolean();
            }

            if (loadedFileBaseVersion < 1050)
            {
                int tempint = reader.ReadInt32();
                string tempstring = reader.ReadString();
            }

            if (loadedFileBaseVersion > 1000)
            {
                GameSettings.Global.ServiceManager.LastServiceID = reader.ReadString();
			}
		}

        protected abstract void restartUserScreen(bool _onlyIfOpen);


        private int[] saveload_retryattempts;
        private float[] saveload_retrytime;
        private bool[] saveload_soon;
        private const int settings_SaveLoadAttempts_Max = 5;
        private const float settings_SaveLoadRetryTime_Max = 0.5f;
        private const string filename_settings = "settings.data";
        private const string filename_roamingextra = "r";
        private const string filename_backupextra = "_backup";
        private const string filename_userdata = "save{0}.data";

        private saveload_state current_saveload_state = saveload_state.length;



        #region Load and Save Status

        private bool hasEverBeenSignedIn = false;
        private bool offlineUserFile_hasData = false;
        private long offlineUserFile_lastUpdated = 0;
        public long LastCopiedOfflineData = 0;
        private bool isFreshInstall = false;
        private bool activeUser_hasData = false;

        public bool HasEverBeenSignedIn
        {
            get
            {
                return hasEverBeenSignedIn;
            }
        }
        public bool OfflineUserFile_hasData
        {
            get
            {
                return offlineUserFile_hasData;
            }
        }
        public bool IsFreshInstall
        {
            get
            {
                return isFreshInstall;
            }
        }

        #endregion






        #region Initialization

        public SaveManagerBase()
        {
            supportsRoamingSettings = false;
            activeUser_hasData = false;
            offlineUserFile_hasData = false;
            offlineUserFile_lastUpdated = 0;
            LastCopiedOfflineData = 0;
            hasEverBeenSignedIn = false;
            savePath = GetSavePath();
            current_saveload_state = saveload_state.length;
            saveload_retryattempts = new int[(int)saveload_state.length];
            saveload_retrytime = new float[(int)saveload_state.length];
            saveload_soon = new bool[(int)saveload_state.length];
            saveload_soon[(int)saveload_state.systemsettings_load] = true;

            SettingsLoaded = false;
            UserDataLoaded = false;
            isInitialized = false;
    }

        

        private bool isInitialized = false;
        public void Initialize(bool _isTombstoning)
        {
            SettingsLoaded = false;
            UserDataLoaded = false;
            savePath = GetSavePath();

            InitializeComponent_PreLoadSettings();

            if (! _isTombstoning)
            {
                saveload_soon[(int)saveload_state.localsettings_load] = true;
                saveload_soon[(int)saveload_state.roamingsettings_load] = true;
                saveload_soon[(int)saveload_state.userdata_load] = true;
            }
            isInitialized = true;
        }

        public void Reset()
        {
            SettingsLoaded = false;
            UserDataLoaded = false;
            isInitialized = false;
        }
        public void Dispose()
        {
            SettingsLoaded = false;
            UserDataLoaded = false;
            isInitialized = false;
        }

        public string SavePath
        {
            get
            {
                return savePath;
            }
        }

        protected string GetSavePath()
        {
            return "";
        }

        public virtual void InitializeComponent_PreLoadSettings()
        {
        }

        #endregion








        #region Update

        public virtual void Update(float _elapsedTime)
        {
            if (isFreshInstall && GameSettings.Global.TotalElapsedTime > 15)
            {
                isFreshInstall = false;
            }

            int saveloadstates_length = saveload_soon.Length;
        
        
            if (! isInitialized)
            {
                return;
            }



            if (skipsaveloadcheck)
            {
                skipsaveloadcheck = false;
                return;
            }
            skipsaveloadcheck = true;

            

            for (int i = 0; i < saveloadstates_length; i++)
            {
                if (saveload_soon[i])
                {

                    if (saveload_retrytime[i] > 0)
                    {
                        saveload_retrytime[i] = Math.Max(0, saveload_retrytime[i] - _elapsedTime);
                    }
                    else if (current_saveload_state == saveload_state.length)
                    {
                        StorageContainerUniversal sc = null;

                        try
                        {
                            switch ((SaveManagerBase.saveload_state)i)
                            {

                                case saveload_state.localsettings_load:
                                case saveload_state.roamingsettings_load:
                                    LoadCommonSettings(sc, LoadTypeEnum.NormalFile_allowBackup);
                                    break;

						        case saveload_state.systemsettings_load:
                                    saveload_soon[i] = false;
							        break;

						        case saveload_state.localsettings_save:
						        case saveload_state.roamingsettings_save:
							        SaveCommonSettings(sc, SaveTypeEnum.Normal_Backup);
							        break;

						        case saveload_state.userdata_load:
							        LoadUserData(sc, LoadTypeEnum.NormalFile_allowBackup);
							        break;

						        case saveload_state.userdata_save:
                                    SaveUserData(sc, SaveTypeEnum.Normal_Backup, new SavedUserData(GameSettings.Global.ServiceManager.LastServiceID, true));
                                    break;
						        }
                        }
                        catch (Exception exc)
                        {
                        }

                        if (sc != null)
                        {
                            sc.Dispose();
                        }
                    }

                    skipsaveloadcheck = false;
                    return;
                }
            }


        }
        #endregion







        #region General Loading

        public enum LoadTypeEnum
        {
            BackUpFile,
            NormalFile_allowBackup,
            NormalFile
        }


        public void LoadUserDataRequest(string _loadas_serviceid, bool _loadas_setasactive)
        {
            loadas = true;
            loadas_serviceid = _loadas_serviceid;
            loadas_notforactive = !_loadas_setasactive;

            UserDataLoaded = false;
            saveload_soon[(int)saveload_state.userdata_load] = true;
        }









        #region Load Settings



        private void LoadCommonSettings(StorageContainerUniversal sc, SaveManagerBase.LoadTypeEnum loadType)
        {
            SaveManagerBase.saveload_state state;
            if (saveload_soon[(int)saveload_state.localsettings_load])
            {
                state = saveload_state.localsettings_load;
            }
            else
            {
                state = saveload_state.roamingsettings_load;
            }
            LoadData_internal(sc, loadType, state);
        }

        private Stream GetLocalReadStream(StorageContainerUniversal _sc, SaveManagerBase.LoadTypeEnum _loadType, string _filename)
        {
            Stream loadstream = null;

            if (_loadType == LoadTypeEnum.BackUpFile)
            {
                _filename += filename_backupextra;
            }



            string fullFilename = Path.Combine(_sc.ContentPath, _filename);
            if (_sc.FileExists(fullFilename, false))
            {
                try
                {
                    loadstream = _sc.OpenFile(fullFilename, FileMode.Open);
                }
                catch (Exception exc)
                {
                    if (loadstream != null)
                    {
                        loadstream.Dispose();
                    }
                    return null;
                }
            }
            else
            {
                if (loadstream != null)
                {
                    loadstream.Dispose();
                }
                return null;
            }

            return loadstream;
        }
        private Stream GetRoamingReadStream(StorageContainerUniversal _sc, SaveManagerBase.LoadTypeEnum _loadType, string _filename, ref bool _loadSuccess)
        {
            Stream loadstream = null;

            if (! supportsRoamingSettings)
            {
                return null;
            }

            _filename += filename_roamingextra;

            if (_loadType == LoadTypeEnum.BackUpFile)
            {
                _filename += filename_backupextra;
            }


            return loadstream;
        }





        public event EventHandler<EventArgs> LoadSettingsCompleted;
        protected virtual void LoadSettingsComplete()
        {
        }

        #endregion






        #region Load UserData

        public event EventHandler<EventArgs> LoadUserDataCompleteEvent;
        protected virtual void LoadUserDataComplete(SavedUserDataBase _loadedData, bool _setasactive)
        {
            
            if (_setasactive)
            {
                string current_serviceid = GameSettings.Global.ServiceManager.LastServiceID;
                LoadValuesFrom(_loadedData);

                if (activeUser_hasData)
                {
                    activeUser_hasData = _loadedData.HasData;
                }
				if (GameSettings.Global.ServiceManager.OnlineUser == null || current_serviceid != GameSettings.Global.ServiceManager.LastServiceID)
				{
					GameSettings.Global.GlobalServicesManager.GlobalServices_GetUser();
                }
                else if (GameSettings.Global.GlobalServicesManager.NeedRefreshServiceData)
                {
                    GameSettings.Global.GlobalServicesManager.RefreshServiceData(true, false);
                }
                if (current_serviceid != GameSettings.Global.ServiceManager.LastServiceID)
                {
                    GameSettings.Global.SaveManager.SaveLoadRequest(SaveManagerBase.SaveLoadRequestFlag.roamingsettings_save);
                }

                restartUserScreen(true);
			}
        }


        public void LoadValuesFrom(SavedUserDataBase savedata)
        {
            UserDataLoaded = true;
			

			GameSettings.Global.ServiceManager.LastServiceID = savedata.ServiceId;
			GameSettings.Global.SaveManager.LastCopiedOfflineData = savedata.LastCopiedOfflineData;

            loadValuesFrom(savedata);
		}
        protected abstract void loadValuesFrom(SavedUserDataBase savedata);

        #endregion






        #region Check Load Read
        private void ReadCommonSettings_local(BinaryReader reader, ref bool loadSuccess)
        {
            loadedFileVersion = reader.ReadInt32();

            if (loadedFileVersion >= firstVersionWithBaseVersion)
            {
                loadedFileBaseVersion = reader.ReadUInt32();
            }

            {
                GameSettings.Global.FullHDTextures = reader.ReadBoolean();
            }

            GameSettings.Global.VSync = reader.ReadBoolean();
            GameSettings.Global.musicVolume = reader.ReadSingle();
            GameSettings.Global.sfxVolume = reader.ReadSingle();

            if (! supportsRoamingSettings)
            {
                ReadRequiredValues(reader);
            }
            if (!ReadCustomSettings(reader))
            {
                    loadSuccess = false;
            }

            GameSettings.Global.hasPlayedBefore = true;
        }

        protected virtual bool ReadCustomSettings(BinaryReader reader)
        {
            return true;
        }


        private void ReadCommonSettings_roaming(BinaryReader reader, ref bool loadSuccess)
        {
            loadedRoamingFileVersion = reader.ReadInt32();

            ReadRequiredValues(reader);


            if (loadedFileBaseVersion < 1050)
            {
                if (!ReadCustomRoamingSettings(reader))
                {
                    loadSuccess = false;
                }
            }
        }

        protected virtual bool ReadCustomRoamingSettings(BinaryReader reader)
        {
            return true;
        }


        #endregion



        #endregion













        #region General Saving

        #region Save Settings

        private void SaveCommonSettings(StorageContainerUniversal sc, SaveTypeEnum saveType)
        {
            saveload_state state;
            if (saveload_soon[(int)saveload_state.localsettings_save])
            {
                state = saveload_state.localsettings_save;
            }
            else
            {
                state = saveload_state.roamingsettings_save;
            }
            SaveData_internal(sc, saveType, null, state);
        }

        private void WriteCommonSettings_local(BinaryWriter writer, ref bool saveSuccess)
        {
            writer.Write(saveFileVersion);
            writer.Write(saveFileBaseVersion);
            writer.Write(GameSettings.Global.FullHDTextures);
            writer.Write(GameSettings.Global.VSync);
            writer.Write(Math.Max(0, Math.Min(1, GameSettings.Global.musicVolume)));
            writer.Write(Math.Max(0, Math.Min(1, GameSettings.Global.sfxVolume)));
            saveSuccess = true;

            if (!supportsRoamingSettings)
            {
                WriteRequiredValues(writer);
            }
            if (! WriteCustomSettings(writer))
            {
                saveSuccess = false;
            }
        }
        private void WriteCommonSettings_roaming(BinaryWriter writer, ref bool saveSuccess)
        {
            writer.Write(saveFileVersion);

            WriteRequiredValues(writer);
            if (! WriteCustomRoamingSettings(writer))
            {
                saveSuccess = false;
            }
        }

        private void WriteRequiredValues(BinaryWriter writer)
        {
            writer.Write(offlineUserFile_hasData);
            writer.Write(offlineUserFile_lastUpdated);
            if (!string.IsNullOrEmpty(GameSettings.Global.ServiceManager.LastServiceID))
            {
                hasEverBeenSignedIn = true;
            }
            writer.Write(hasEverBeenSignedIn);
            writer.WriteAlways(GameSettings.Global.ServiceManager.LastServiceID);
        }

        protected virtual bool WriteCustomSettings(BinaryWriter writer)
        {
            return true;
        }

        protected virtual bool WriteCustomRoamingSettings(BinaryWriter writer)
        {
            return false;
        }

        #endregion





        #region Write The Streams


        public Stream GetLocalWriteStream(StorageContainerUniversal _sc, string _filename)
        {
            string fullFilename = Path.Combine(_sc.ContentPath, _filename);
            if (_sc.FileExists(fullFilename, false))
            {
                _sc.DeleteFile(fullFilename, false);
            }
            return _sc.CreateFile(fullFilename, false);
        }
        #endregion





        #region Save UserData

        public enum SaveTypeEnum
        {
            Normal,
            Normal_Backup
        }

        public bool SaveUserData(StorageContainerUniversal sc, SaveTypeEnum saveType, SavedUserDataBase _toSave)
        {
            return this.SaveData_internal(sc, saveType, _toSave, saveload_state.userdata_save);
        }





        #endregion







        public virtual bool IsSaving
        {
            get
            {
                return wantsToSaveBaseSoon || current_saveload_state != SaveManagerBase.saveload_state.length;
            }
        }
        private SaveLoadRequestFlag saveload_stateToRequestFlag(saveload_state state)
        {
            return (SaveLoadRequestFlag)Math.Pow(2, (int)state);
        }











        #region General Load Save Methods

        [Flags]
        public enum SaveLoadRequestFlag
        {
            systemsettings_load = 1,
            localsettings_load = 2,
            roamingsettings_load = 4,
            userdata_load = 8,
            systemsettings_save = 16,
            userdata_save = 32,
            localsettings_save = 64,
            roamingsettings_save = 128
        }

        private enum saveload_state
        {
            systemsettings_load = 0,
            localsettings_load,
            roamingsettings_load,
            userdata_load,
            systemsettings_save,
            userdata_save,
            localsettings_save,
            roamingsettings_save,
            length
        }
        protected bool wantsToLoadBaseSoon
        {
            get
            {
                return saveload_soon[(int)saveload_state.localsettings_load] || saveload_soon[(int)saveload_state.systemsettings_load] || (saveload_soon[(int)saveload_state.roamingsettings_load]) || (saveload_soon[(int)saveload_state.userdata_load]);
            }
        }
        protected bool wantsToSaveBaseSoon
        {
            get
            {
                return (saveload_soon[(int)saveload_state.userdata_save]) || (saveload_soon[(int)saveload_state.localsettings_save]) || (saveload_soon[(int)saveload_state.roamingsettings_save]) || (saveload_soon[(int)saveload_state.systemsettings_save]);
            }
        }
        public bool SupportRoamingSettings
        {
            get
            {
                return supportsRoamingSettings;
            }
        }

        #endregion






        private bool loadas = false;
        private string loadas_serviceid;
        private bool loadas_notforactive;

        private bool skipsaveloadcheck = false;




        #region Load Methods

        private bool LoadData_internal(StorageContainerUniversal sc, SaveManagerBase.LoadTypeEnum loadType, saveload_state _whatToLoad)
        {
            if (current_saveload_state != saveload_state.length)
            {
                return false;
            }
            if (!SettingsLoaded && (_whatToLoad != saveload_state.localsettings_load && _whatToLoad != saveload_state.roamingsettings_load))
			{
                return false;
            }
            if (!saveload_soon[(int)_whatToLoad] && loadType != LoadTypeEnum.BackUpFile)
            {
                return false;
            }
            current_saveload_state = _whatToLoad;

            bool loadSuccess = true;
            bool scShouldBeDisposed = false;


            // userdata load only
            SavedUserData _loadedData = null;
            string serviceid = null;
            if (_whatToLoad == saveload_state.userdata_load)
            {
                serviceid = loadas ? loadas_serviceid : GameSettings.Global.ServiceManager.LastServiceID;
                if (serviceid == null)
                {
                    serviceid = "";
                }
                _loadedData = new SavedUserData(serviceid);
            }


            saveload_soon[(int)current_saveload_state] = false;

            bool roaming = (_whatToLoad == saveload_state.userdata_load && supportsRoamingSettings) || (_whatToLoad == saveload_state.roamingsettings_load);
            if (roaming && !supportsRoamingSettings)
            {
                loadSuccess = true;
            }
            else
            {
                if (sc == null)
                {
                    scShouldBeDisposed = true;
                    sc = new StorageContainerUniversal(savePath);
                }
                Stream loadstream = null;
                try
                {
                    string _filename = (_whatToLoad == saveload_state.userdata_load ? string.Format(SaveManagerBase.filename_userdata, serviceid) : SaveManagerBase.filename_settings);

                    
                    if (roaming)
                    {
                        loadstream = GetRoamingReadStream(sc, loadType, _filename, ref loadSuccess);
                        if (loadstream != null)
                        {
                            using (BinaryReader reader = new BinaryReader(loadstream))
                            {
                                loadstream = null;
                                ReadData(reader, _loadedData, _whatToLoad, ref loadSuccess);
                            }
                            
                        }
                        
                    }
                    else
                    {
                        loadstream = GetLocalReadStream(sc, loadType, _filename);
                        bool loadstreamwasnull = loadstream == null;
                        if (loadstream != null)
                        {
                            using (BinaryReader reader = new BinaryReader(loadstream))
                            {
                                loadstream = null;
                                ReadData(reader, _loadedData, _whatToLoad, ref loadSuccess);
                            }
                        }

                        if (_whatToLoad == saveload_state.localsettings_load && ! SettingsLoaded && (! loadSuccess || loadstreamwasnull))
                        {// in case it failed which we assume it did
                            isFreshInstall = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    loadSuccess = false;
                }
                if (loadstream != null)
                {
                    loadstream.Dispose();
                }
            }

            int stateIndex = (int)current_saveload_state;
            current_saveload_state = saveload_state.length;

            if (loadSuccess || loadType == LoadTypeEnum.BackUpFile || saveload_retryattempts[stateIndex] > settings_SaveLoadAttempts_Max)
            {
                saveload_retryattempts[stateIndex] = 0;
                saveload_retrytime[stateIndex] = 0;

                if (loadSuccess || loadType != LoadTypeEnum.NormalFile_allowBackup)
                {
                    if (scShouldBeDisposed)
                    {
                        sc.Dispose();
                    }
                    if (_whatToLoad == saveload_state.userdata_load)
                    {
                        if ((serviceid == "" || serviceid == null))
                        {
                            bool offlineUserFile_hadData = _loadedData != null ? _loadedData.HasData : false;
                            if (offlineUserFile_hadData && (! offlineUserFile_hasData))
                            {
                                SaveLoadRequest(SaveLoadRequestFlag.roamingsettings_save);
                                offlineUserFile_hasData = offlineUserFile_hadData;
                            }
                        }
                        bool _setasactive = (!loadas || !loadas_notforactive);
                        if (_loadedData == null)
                        {
                            _loadedData = new SavedUserData(serviceid);
                        }
                        LoadUserDataComplete(_loadedData, _setasactive);
                        if (LoadUserDataCompleteEvent != null)
                        {
                            LoadUserDataCompleteEvent.Invoke(_loadedData, EventArgs.Empty);
                        }
                        loadas = false;
                        loadas_serviceid = null;
                        loadas_notforactive = false;
					}
					else if (_whatToLoad == saveload_state.localsettings_load || _whatToLoad == saveload_state.roamingsettings_load)
					{
						SettingsLoaded = !saveload_soon[(int)saveload_state.localsettings_load] && !saveload_soon[(int)saveload_state.roamingsettings_load];

                        if (SettingsLoaded)
                        {
                            LoadSettingsComplete();
                            if (LoadSettingsCompleted != null)
                            {
                                LoadSettingsCompleted(null, EventArgs.Empty);
                            }
                        }

                        if (_whatToLoad == saveload_state.localsettings_load)
						{
							AudioManagerBase.setVolumes();
							try
							{
								if (!GameSettings.Global.CustomMusic && MediaPlayer.GameHasControl)
								{
									MediaPlayer.Volume = GameSettings.Global.musicVolume;
								}
							}
							catch (Exception e)
							{
								GameSettings.Global.CustomMusic = true;
							}
						}
					}
                }
                else
                {
                    LoadData_internal(sc, LoadTypeEnum.BackUpFile, _whatToLoad);
                }
            }
            else
            {
                if (scShouldBeDisposed)
                {
                    sc.Dispose();
                }
                saveload_retrytime[stateIndex] = settings_SaveLoadRetryTime_Max;
                saveload_retryattempts[stateIndex]++;
                saveload_soon[stateIndex] = true;
            }

            return true;
        }



        

        public SavedUserDataBase MergeUserData(SavedUserDataBase _data_from, string _from_serviceid, SavedUserDataBase _data_to, string _to_serviceid)
        {
            SavedUserDataBase _data_merged = mergeUserData(_data_from, _data_to, _to_serviceid);
            _data_merged.ServiceId = _to_serviceid;

            mergeUserFiles(_from_serviceid, _to_serviceid);
            LastCopiedOfflineData = DateTime.Now.Ticks;
            _data_merged.LastCopiedOfflineData = LastCopiedOfflineData;

            restartUserScreen(true);

            return _data_merged;
        }

        public void CopyOfflineUserFiles(string _to_serviceid)
        {
            try
            {
                mergeUserFiles("", _to_serviceid);
            }
            catch (Exception exc)
            {
            }
        }

        protected abstract void mergeUserFiles(string _from_serviceid, string _to_serviceid);
        protected abstract SavedUserDataBase mergeUserData(SavedUserDataBase _data_from, SavedUserDataBase _data_to, string _to_serviceid);



        private void ReadData(BinaryReader reader, SavedUserDataBase _loadedData, saveload_state _whatToLoad, ref bool loadSuccess)
        {
            if (_whatToLoad == saveload_state.userdata_load)
            {
                if (! _loadedData.ReadData(reader))
                {
                    loadSuccess = false;
                }
            }
            else if (_whatToLoad == saveload_state.localsettings_load)
            {
                ReadCommonSettings_local(reader, ref loadSuccess);
            }
            else if (_whatToLoad == saveload_state.roamingsettings_load)
            {
                ReadCommonSettings_roaming(reader, ref loadSuccess);
            }
        }




        public virtual SavedUserDataBase ActiveDataToSaveData()
        {
            return null;
        }

        #endregion






        #region Save Methods

        public bool ShowMergeButton()
        {
            if (string.IsNullOrEmpty(GameSettings.Global.ServiceManager.LastServiceID))
            {
                return false;
            }
            if (!GameSettings.Global.SaveManager.OfflineUserFile_hasData)
            {
                return false;
            }

            return LastCopiedOfflineData == 0 || LastCopiedOfflineData < offlineUserFile_lastUpdated;
        }

        public bool IsMergingUser
        {
            get
            {
                return isMergingUser;
            }
        }

		public void Ask_MergeOfflineSaveWithCurrent()
		{
			if (!SettingsLoaded)
			{
				return;
			}
			if (!UserDataLoaded)
			{
				return;
			}
            if (isMergingUser)
            {
                return;
            }
            CommonMsgScreenBase msgscreen = new CommonMsgScreenBase(StringsBase.Get("user_merge_title"), 0, StringsBase.Get("user_merge_copyfrom"), 0, true);
            msgscreen.AddButton(true, null, 175, StringsBase.Get("com_btn_cancel"));
            msgscreen.AddButton(false, "yes", 175, StringsBase.Get("com_yes"));
            msgscreen.Selected += (sender, e) =>
            {
                switch (e.ID_string)
                {
                    case "yes":
                        MergeOfflineSaveWithCurrent();
                        break;
                    default:
                        break;
                }
            };

            GameSettings.Global.GetScreenManager().AddScreen(msgscreen);
        }

		public void MergeOfflineSaveWithCurrent()
		{
			if (!SettingsLoaded)
			{
				return;
			}
			if (!UserDataLoaded)
			{
				return;
			}
			if (isMergingUser)
			{
				return;
			}
			isMergingUser = true;


			merge_loadUsercompleteDelegate = delegate (object lc_sender, EventArgs lc_e)
			{
				if (lc_sender != null)
				{
					try
					{
						SavedUserDataBase _loadedUser = (SavedUserDataBase)lc_sender;

						SavedUserDataBase saveuserdata_active = ActiveDataToSaveData();

						SavedUserDataBase data_merged = MergeUserData(_loadedUser, "", saveuserdata_active, GameSettings.Global.ServiceManager.LastServiceID);
						ClearUserData(GameSettings.Global.ServiceManager.LastServiceID_nonnull);

						LoadValuesFrom(data_merged);
						SaveLoadRequest(SaveLoadRequestFlag.userdata_save | SaveLoadRequestFlag.roamingsettings_save);

						GameSettings.Global.GlobalServicesManager.GlobalServices_GetUser();
					}
					catch (Exception exc)
					{
					}
                }
				isMergingUser = false;
				GameSettings.Global.SaveManager.LoadUserDataCompleteEvent -= merge_loadUsercompleteDelegate;
                merge_loadUsercompleteDelegate = null;

			};

			LoadUserDataCompleteEvent += merge_loadUsercompleteDelegate;
			LoadUserDataRequest(null, false);
		}

	
	private bool isMergingUser = false;
	private EventHandler<EventArgs> merge_loadUsercompleteDelegate;





	private void LoadUserData(StorageContainerUniversal sc, SaveManagerBase.LoadTypeEnum loadType)
        {
            LoadData_internal(sc, loadType, saveload_state.userdata_load);
        }

        
        private bool SaveData_internal(StorageContainerUniversal sc, SaveTypeEnum saveType, SavedUserDataBase _toSave, saveload_state _whatToSave)
        {
            
            if (! SettingsLoaded)
            {
                return false;
            }
            if (!UserDataLoaded)
            {
                return false;
            }
            if (current_saveload_state != saveload_state.length)
            {
                return false;
            }
            if (!saveload_soon[(int)_whatToSave])
            {
                return false;
            }
            if (_whatToSave == saveload_state.userdata_save && _toSave == null)
            {
                return false;
            }

            current_saveload_state = _whatToSave;

            bool saveSuccess = false;
            bool scShouldBeDisposed = false;

            string _loadserviceid = "";
            if (_whatToSave == saveload_state.userdata_save)
            {
                _loadserviceid = _toSave.ServiceId == null ? "" : _toSave.ServiceId;
            }

            saveload_soon[(int)current_saveload_state] = false;

            bool roaming = (_whatToSave == saveload_state.userdata_save && supportsRoamingSettings) || (_whatToSave == saveload_state.roamingsettings_save);
            if (roaming && !supportsRoamingSettings)
            {
                saveSuccess = true;
            }
            else
            {
                if (sc == null)
                {
                    scShouldBeDisposed = true;
                    sc = new StorageContainerUniversal(savePath);
                }
                string _filename = (_whatToSave == saveload_state.userdata_save ? string.Format(SaveManagerBase.filename_userdata, _loadserviceid) : SaveManagerBase.filename_settings);
                if (roaming)
                {
                    _filename += SaveManagerBase.filename_roamingextra;
                }
                else
                {
                    
                    Stream writeStream = null;
                    try
                    {
                        writeStream = GetLocalWriteStream(sc, _filename);
                        using (BinaryWriter writer = new BinaryWriter(writeStream))
                        {
                            writeStream = null;
                            WriteData(writer, _toSave, _whatToSave, ref saveSuccess);
                        }
                    }
                    catch (Exception exc)
                    {
                        saveSuccess = false;
                    }
                    finally
                    {
                        if (writeStream != null)
                        {
                            writeStream.Dispose();
                        }
                    }
                }
                try
                {
                    if (saveType == SaveTypeEnum.Normal_Backup && saveSuccess)
                    {
                        string _backupFilename = (_whatToSave == saveload_state.userdata_save ? string.Format(SaveManagerBase.filename_userdata, _loadserviceid) : SaveManagerBase.filename_settings);
                        string _fullFilename = Path.Combine(sc.ContentPath, _backupFilename) + (roaming ? filename_roamingextra : "");

                        if (! roaming)// additional backups unnessecery
                        {
                            sc.CopyFile(_fullFilename, _fullFilename + filename_backupextra, true, roaming);
                        }
                    }
                }
                catch (Exception e)
                {
                }
            }



            if (scShouldBeDisposed)
            {
                sc.Dispose();
            }

            int stateIndex = (int)current_saveload_state;
            current_saveload_state = saveload_state.length;

            if (saveSuccess || saveload_retryattempts[stateIndex] >= settings_SaveLoadAttempts_Max)
            {
                saveload_retryattempts[stateIndex] = 0;
                saveload_retrytime[stateIndex] = 0;

                if (_whatToSave == saveload_state.userdata_save && _toSave != null)
                {
                    if (_toSave.ServiceId == "" || _toSave.ServiceId == null)
                    {
                        if (_toSave.HasData)
                        {
                            offlineUserFile_lastUpdated = DateTime.Now.Ticks;

                            if (!offlineUserFile_hasData)
                            {
                                offlineUserFile_hasData = _toSave.HasData;
                                SaveLoadRequest(SaveLoadRequestFlag.roamingsettings_save);
                            }
                        }
                    }
                    if (GameSettings.Global.ServiceManager.EqualsLastServiceID(_toSave.ServiceId))
                    {
                        activeUser_hasData = _toSave.HasData;
                    }
                }
            }
            else
            {
                saveload_retrytime[stateIndex] = settings_SaveLoadRetryTime_Max;
                saveload_retryattempts[stateIndex]++;
                saveload_soon[stateIndex] = true;
            }
            return saveSuccess;
        }
        private void WriteData(BinaryWriter writer, SavedUserDataBase _toSave, saveload_state _whatToSave, ref bool saveSuccess)
        {
            saveSuccess = true;

            if (_whatToSave == saveload_state.userdata_save)
            {
                if (! _toSave.WriteData(writer))
                {
                    saveSuccess = false;
                }
            }
            else if (_whatToSave == saveload_state.localsettings_save)
            {
                WriteCommonSettings_local(writer, ref saveSuccess);
            }
            else if (_whatToSave == saveload_state.roamingsettings_save)
            {
                WriteCommonSettings_roaming(writer, ref saveSuccess);
            }
        }

        public virtual void ClearUserData(string _new_serviceid)
        {
            saveload_soon[(int)saveload_state.userdata_save] = false;
            activeUser_hasData = false;
        }
        protected void SetHasActiveUserData(bool _activeUser_hasData)
        {
            activeUser_hasData = _activeUser_hasData;
        }
        public void SetHasOfflineUserData(bool _offlineUserFile_hasData)
        {
            if (_offlineUserFile_hasData)
            {
                offlineUserFile_lastUpdated = DateTime.Now.Ticks;
            }
            if (offlineUserFile_hasData != _offlineUserFile_hasData)
            {
                offlineUserFile_hasData = _offlineUserFile_hasData;
                SaveLoadRequest(SaveLoadRequestFlag.roamingsettings_save);
            }
        }
        #endregion






        protected void UnSetSaveLoadRequest(SaveLoadRequestFlag flags)
        {
            for (int i = 0; i < (int)saveload_state.length; i++)
            {
                if (flags.HasFlag(saveload_stateToRequestFlag((saveload_state)i)))
                {
                    saveload_soon[i] = false;
                }
            }
        }

        private bool isRunningSaveAllNowRequest = false;
        private float lastSaveAllNowRequest = 0;
        public void SaveAllRequest(bool _now)
        {
            if (! SettingsLoaded || !UserDataLoaded || isRunningSaveAllNowRequest)
            {
                return;
            }
            if (GameSettings.Global.TotalElapsedTime - lastSaveAllNowRequest < 3)
            {
                return;
            }

            isRunningSaveAllNowRequest = _now;
            SaveLoadRequest(SaveLoadRequestFlag.userdata_save | SaveLoadRequestFlag.localsettings_save | SaveLoadRequestFlag.roamingsettings_save);
            if (_now)
            {
                lastSaveAllNowRequest = GameSettings.Global.TotalElapsedTime;
                SaveNow();
                isRunningSaveAllNowRequest = false;
            }
        }

        public void SaveLoadRequest(SaveLoadRequestFlag savewhat)
        {
            for (int i = 0; i < (int)saveload_state.length; i++)
            {
                if (savewhat.HasFlag(saveload_stateToRequestFlag((saveload_state)i)))
                {
                    saveload_soon[i] = true;
                }
            }
            if (! supportsRoamingSettings)
            {
                if (savewhat.HasFlag(SaveLoadRequestFlag.roamingsettings_save))
                {
                    saveload_soon[(int)(saveload_state.localsettings_save)] = true;
                }
                if (savewhat.HasFlag(SaveLoadRequestFlag.roamingsettings_load))
                {
                    saveload_soon[(int)(saveload_state.localsettings_load)] = true;
                }

                saveload_soon[(int)(saveload_state.systemsettings_load)] = false;
                saveload_soon[(int)(saveload_state.systemsettings_save)] = false;
            }
        }

        public bool SaveNow()
        {
            if (!SettingsLoaded)
            {
                return false;
            }

            if (current_saveload_state != saveload_state.length)
            {
                System.Threading.Thread.Sleep(500);
            }

            if (current_saveload_state != saveload_state.length)
            {
                return false;
            }

            int saveloadstates_length = saveload_soon.Length;
            for (int i = 0; i < saveloadstates_length; i++)
            {
                if (saveload_soon[i])
                {
                    StorageContainerUniversal sc = null;
                    try
                    {
                        switch ((SaveManagerBase.saveload_state)i)
                        {

                            case saveload_state.localsettings_save:
                            case saveload_state.roamingsettings_save:
                                SaveData_internal(sc, SaveTypeEnum.Normal, null, (saveload_state)i);
                                break;


                            case saveload_state.userdata_save:
                                if (UserDataLoaded)
                                {
                                    SavedUserData data = new SavedUserData(GameSettings.Global.ServiceManager.LastServiceID, true);
                                    if (data != null)
                                    {
                                        SaveUserData(sc, SaveTypeEnum.Normal, data);
                                    }
                            }
                                break;
                        }
                    }
                    catch (Exception exc)
                    {
                    }
                    if (sc != null)
                    {
                        sc.Dispose();
                    }
                }
            }
            return true;
        }
    }
    #endregion
}
