using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
#if NETFX_CORE
using Windows.Storage;
#endif
using TKara;
using SharedClasses;
#if WINDOWS_PHONE
using System.IO.IsolatedStorage;

#endif

namespace TKara
{
    public class SaveManager : SaveManagerBase
	{

		protected override int saveFileVersion { get { return 1700;} }
		
		public bool LoadingPuzzleList;

		public Dictionary<string, bool> SavedPuzzlesNeedSave = new Dictionary<string, bool>();
		public Dictionary<string, bool> SavedPuzzlesNeedRemove = new Dictionary<string, bool>();
		public Dictionary<string, SavedPuzzleBinary> SavedPuzzles = new Dictionary<string, SavedPuzzleBinary>();

		public SaveManager()
		{
			firstVersionWithBaseVersion = 1700;
		}

		public override void Update(float _elapsedTime)
		{
			if (SavedPuzzlesNeedRemove.Count > 0 || SavedPuzzlesNeedSave.Count > 0)
			{
				StorageContainerUniversal storageContainerS = null;
				try
				{
					storageContainerS = new StorageContainerUniversal(savePath);
					if (SavedPuzzlesNeedRemove.Count > 0)
					{
						foreach (string puzzleName in SavedPuzzlesNeedRemove.Keys)
						{
							if (SavedPuzzles.ContainsKey(puzzleName)) SavedPuzzles.Remove(puzzleName);
							string fileName = puzzleName+".data";
							string path = savePath + fileName;
							if (storageContainerS.FileExists(path, supportsRoamingSettings)) storageContainerS.DeleteFile(path, supportsRoamingSettings);
						}
						SavedPuzzlesNeedRemove.Clear();
					}
					if (SavedPuzzlesNeedSave.Count > 0)
					{
						List<string> list = new List<string>();
						foreach (string text in SavedPuzzlesNeedSave.Keys)
						{
							if (SavedPuzzles.ContainsKey(text))
							{
								try
								{
                                    if (SavedPuzzles[text].Save(storageContainerS)) list.Add(text);
								}
								catch
								{
									SavedPuzzles[text].TimesSaveFailed++;
									if (SavedPuzzles[text].TimesSaveFailed > 5) list.Add(text);
								}
							}
							else
							{
								list.Add(text);
							}
						}
						foreach (string text in list)
						{
							SavedPuzzlesNeedSave.Remove(text);
						}
					}
				}
				catch
				{
				}
				if (storageContainerS != null) storageContainerS.Dispose();
			}
			base.Update(_elapsedTime);
		}

		
		public override void InitializeComponent_PreLoadSettings()
		{
			GameSettings.Global.musicVolume = 1f;
			GameSettings.Global.sfxVolume = 1f;
			base.InitializeComponent_PreLoadSettings();
		}

		public void RemovePuzzleRequest(string puzzleName)
		{
			if (SavedPuzzles.ContainsKey(puzzleName)) SavedPuzzles.Remove(puzzleName);
			if (SavedPuzzlesNeedRemove.ContainsKey(puzzleName)) SavedPuzzlesNeedRemove[puzzleName] = true;
			else SavedPuzzlesNeedRemove.Add(puzzleName, true);
		}

		public void SavePuzzleRequest(bool now, SavedPuzzleBinary savedPuzzle, StorageContainerUniversal sc)
		{
			string serviceid = GameSettings.Global.ServiceManager.LastServiceID_nonnull;

			string puzzleName = serviceid + "_" + GameSettings.CurrentSavedPuzzle.Name;
			if (SavedPuzzles.ContainsKey(puzzleName)) SavedPuzzles[puzzleName] = (SavedPuzzleBinary)GameSettings.CurrentSavedPuzzle.Clone();
			else SavedPuzzles.Add(puzzleName, (SavedPuzzleBinary)GameSettings.CurrentSavedPuzzle.Clone());
			if (now)
			{
				try
				{
					if (SavedPuzzles[puzzleName].Save(sc) && SavedPuzzlesNeedSave.ContainsKey(puzzleName)) SavedPuzzlesNeedSave.Remove(puzzleName);
				}
				catch
				{
				}
			}
			else
			{
				if (SavedPuzzlesNeedSave.ContainsKey(puzzleName)) SavedPuzzlesNeedSave[puzzleName] = true;
				else SavedPuzzlesNeedSave.Add(puzzleName, true);
				if (SavedPuzzles.ContainsKey(puzzleName)) { SavedPuzzles[puzzleName].TimesSaveFailed = 0;}
			}
		}
				
		#region read
		public bool WriteActiveUserData(BinaryWriter writer, ref bool hasData)
		{
            bool succ = true;
            try
            {
                writer.Write(GameSettings.DisplayHelp);
                int nrOfScoresDone = 0;
                for (int dif = 0; dif < GameSettings.Global.LocalScores.Length; dif++)
                {
                    foreach (ScoreboardEntry entry in GameSettings.Global.LocalScores[dif])
                        if (entry != null && (entry.username != null || entry.userid > 0)) nrOfScoresDone++;
                }
                writer.Write(nrOfScoresDone);
                for (int dif = 0; dif < GameSettings.Global.LocalScores.Length; dif++)
                    foreach (ScoreboardEntry entry in GameSettings.Global.LocalScores[dif])
                        if (entry != null && (entry.username != null || entry.userid > 0))
                        {
                            writer.Write((byte)dif);
                            entry.Write(writer);
                            if (!hasData) hasData = true;
                        }
                {
                    byte planetsCount = (byte)GameSettings.Global.CampaignMapList.Length;
                    writer.Write(planetsCount);
                    for (int p = 0; p < planetsCount; p++)
                    {
                        writer.Write(GameSettings.Global.CampaignPlanets[p].name);
                        writer.Write(GameSettings.Global.CampaignPlanets[p].hasDisplayedHelpForPlanetOnce);
                    }
                    {
                        GameSettings.CampaignMap[][] campaignMapList = GameSettings.Global.CampaignMapList;
                        ushort stagesCount = 0;
                        for (int p = 0; p < campaignMapList.Length; p++)
                            for (int m = 0; m < campaignMapList[p].Length; m++)
                                if (campaignMapList[p][m].bestStars > 0 && campaignMapList[p][m].name != null)
                                    stagesCount++;
                        writer.Write(stagesCount);
                        for (int p = 0; p < campaignMapList.Length; p++)
                        {
                            for (int m = 0; m < campaignMapList[p].Length; m++)
                            {
                                if (campaignMapList[p][m].bestStars > 0 && campaignMapList[p][m].name != null)
                                {
                                    writer.Write(campaignMapList[p][m].name);
                                    writer.Write(campaignMapList[p][m].bestStars);
                                    writer.Write(campaignMapList[p][m].bestMoves);
                                    writer.Write(campaignMapList[p][m].bestTime);
                                    writer.Write(campaignMapList[p][m].bestScore);
                                }
                            }
                        }
                        if (stagesCount > 0) hasData = true;
                    }
                    writer.Write((byte)GameSettings.Global.Social_sharewaitdate.Keys.Count);
                    foreach (int actiontype in GameSettings.Global.Social_sharewaitdate.Keys)
                    {
                        writer.Write((byte)actiontype);
                        writer.Write(GameSettings.Global.Social_sharewaitdate[actiontype]);
                    }
                    {
                        byte dicLength = (byte)(GameSettings.Global.Social_pointscollected.Length);
                        int nrOfSP = 0;
                        for (byte spt = 0; spt < dicLength; spt++)//spt: SharedPoints Type
                        {
                            Dictionary<int, List<GameSettings.SharedItem>> dic = GameSettings.Global.Social_pointscollected[spt];

                            if (dic != null) foreach (int koid in dic.Keys) foreach (GameSettings.SharedItem item in dic[koid]) for (int network = 0; network < item.OnNetwork.Length; network++) if (item.OnNetwork[network]) nrOfSP++;
                        }

                        writer.Write(nrOfSP);

                        for (byte spt = 0; spt < dicLength; spt++)
                        {
                            Dictionary<int, List<GameSettings.SharedItem>> dic = GameSettings.Global.Social_pointscollected[spt];
                            if (dic != null ? dic.Keys.Count > 0 : false)
                            {
                                foreach (int key1 in dic.Keys)
                                {
                                    foreach (GameSettings.SharedItem item in dic[key1])
                                    {

                                        for (int network = 0; network < item.OnNetwork.Length; network++)
                                        {
                                            if (item.OnNetwork[network])
                                            {
                                                writer.Write(spt);
                                                writer.Write(key1);
                                                writer.Write(item.Value_int);
                                                writer.WriteAlways(item.Value_string);
                                                writer.Write((byte)network);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        {
                            bool help_hdbho = GameSettings.Global.HasDisplayedBlockHelpOnce;
                            bool help_hdfho = GameSettings.Global.HasDisplayedFinalHelpOnce;
                            byte[] help_hdgho = GameSettings.Global.HasDisplayedGameModeHelpOnce.ToArray();
                            writer.Write(help_hdbho);
                            if (help_hdgho != null)
                            {
                                writer.Write((byte)help_hdgho.Length);
                                foreach (byte b in help_hdgho) writer.Write(b);
                            }
                            else writer.Write((byte)0);
                            writer.Write(help_hdfho);
                            help_hdgho = null;
                        }
                    }
                }
            }
			#endregion

			#region save
			catch 
			{
				succ = false;
			}
			return succ;
		}
		protected override bool WriteCustomSettings(BinaryWriter writer)
		{
			return base.WriteCustomSettings(writer);
		}

		protected override bool ReadCustomSettings(BinaryReader reader)
		{

			bool result = base.ReadCustomSettings(reader);
			loadedRoamingFileVersion = loadedFileVersion;
			for (int a = 0; a < GameSettings.Global.LocalScores.Length; a++)
			{
				GameSettings.Global.LocalScores[a].Clear();
			}

			if (loadedRoamingFileVersion < 1700)//load data from universal file
			{
				SavedUserData savedUserData_10_8_1 = new SavedUserData(GameSettings.Global.ServiceManager.LastServiceID);
				savedUserData_10_8_1.ReadData(reader, loadedRoamingFileVersion);

				if (savedUserData_10_8_1.HasData)
				{
					SetHasActiveUserData(true);
					SetHasOfflineUserData(true);
				}
				UnSetSaveLoadRequest(SaveManagerBase.SaveLoadRequestFlag.userdata_load);

				LoadUserDataComplete(savedUserData_10_8_1, true);
			}

			return result;
		}
		#endregion
		protected override void loadValuesFrom(SavedUserDataBase _savedata)
		{
			SavedUserData savedata = (SavedUserData)_savedata;

			GameSettings.DisplayHelp = savedata.displayhelp;
			for (int d = 0; d < GameSettings.Global.LocalScores.Length; d++)
			{
				GameSettings.Global.LocalScores[d].Clear();
				if (savedata.scores != null && savedata.scores.Length > d && savedata.scores[d] != null)
				{
					GameSettings.Global.LocalScores[d] = savedata.scores[d];
				}
			}
			if (savedata.planethelp_s != null && savedata.planethelp_s.Length > 0)
			{
				foreach (SavedUserData.PlanetHelp planethelp in savedata.planethelp_s)
				{
					for (int p = 0; p < GameSettings.Global.CampaignPlanets.Length; p++)
					{
						if (GameSettings.Global.CampaignPlanets[p].name == planethelp.name)
						{
							GameSettings.Global.CampaignPlanets[p].hasDisplayedHelpForPlanetOnce = planethelp.hasdisplayed;
							break;
						}
					}
				}
			}

			GameSettings.CampaignMap[][] campaignMapList = GameSettings.Global.CampaignMapList;

			if (savedata.planet_s != null && savedata.planet_s.Length > 0)
			{
				foreach (SavedUserData.Planet planet in savedata.planet_s)
				{
					bool found = false;
					for (int p = 0; p < campaignMapList.Length; p++)
					{
						for (int m = 0; m < campaignMapList[p].Length; m++)
						{
							if (!found && campaignMapList[p][m].name == planet.name)
							{
								GameSettings.Global.CampaignPlanets[p].nrOfStars += planet.bestStars;

								campaignMapList[p][m].bestStars = planet.bestStars;
								campaignMapList[p][m].bestMoves = planet.bestMoves;
								campaignMapList[p][m].bestTime = planet.bestTime;
								campaignMapList[p][m].bestScore = planet.bestScore;
								found = true;
								break;
							}
						}
					}

				}
			}

			int nrOfShareWaits = savedata.sp_wait == null ? 0 : savedata.sp_wait.Length;

			for (int i = 0; i < nrOfShareWaits; i++)
			{
				byte actionType = savedata.sp_wait[i].atype;

				if (!GameSettings.Global.Social_sharewaitdate.ContainsKey(actionType)) GameSettings.Global.Social_sharewaitdate.Add(actionType, savedata.sp_wait[i].date);
			}
			int nrOfSPShared = savedata.sp_data == null ? 0 : savedata.sp_data.Length;

			for (int i = 0; i < nrOfSPShared; i++)
			{
				GameSettings.Global.social_AddToShareList_common((GameSettings.SharedItem.SocialPointsType)(savedata.sp_data[i].sptype), savedata.sp_data[i].key, savedata.sp_data[i].value_int, savedata.sp_data[i].value_string, (GameSettings.SharedItem.SocialNetworkEnum)(savedata.sp_data[i].network), true);
			}
			GameSettings.Global.social_RefreshSocialPoints();

			GameSettings.Global.HasDisplayedBlockHelpOnce = savedata.help_hdbho;
			GameSettings.Global.HasDisplayedGameModeHelpOnce = savedata.help_hdgho != null ? new List<byte>(savedata.help_hdgho) : new List<byte>();
			GameSettings.Global.HasDisplayedFinalHelpOnce = savedata.help_hdfho;
			LoadGameModeProgress();

			if(GameSettings.stats == null)
			{
				GameSettings.stats = new Statistics();
			}
			GameSettings.stats.Initialize();
		}

		public void ClearSavedPuzzleCache()
		{
			SavedPuzzlesNeedSave.Clear();
			SavedPuzzlesNeedRemove.Clear();
			if (SavedPuzzles != null) SavedPuzzles.Clear();
		}
		public override void ClearUserData(string _new_serviceid)
		{
			ClearSavedPuzzleCache();

			GameSettings.DisplayHelp = true;
			TKara.ScreenManager.AchievementManager.Reset();
			for(int dif = 0; dif < GameSettings.Global.LocalScores.Length; dif++)
				GameSettings.Global.LocalScores[dif].Clear();
			for (int i = 0; i < GameSettings.Global.CampaignPlanets.Length; i++)
			{
				GameSettings.Global.CampaignPlanets[i].hasDisplayedHelpForPlanetOnce = false;
			}


			GameSettings.CampaignMap[][] campaignMapList = GameSettings.Global.CampaignMapList;
			for (int p = 0; p < campaignMapList.Length; p++)
			{
				GameSettings.Global.CampaignPlanets[p].nrOfStars = 0;
				for (int m = 0; m < campaignMapList[p].Length; m++)
				{
					campaignMapList[p][m].bestStars = 0;
					campaignMapList[p][m].bestMoves = 0;
					campaignMapList[p][m].bestTime = 0;
					campaignMapList[p][m].bestScore = 0;
				}
			}
			
			if(GameSettings.Global.Social_sharewaitdate != null) GameSettings.Global.Social_sharewaitdate.Clear();

			if (GameSettings.Global.Social_pointscollected != null) for (int i = 0; i < GameSettings.Global.Social_pointscollected.Length; i++) GameSettings.Global.Social_pointscollected[i] = null;
			GameSettings.Global.SocialPoints = 0;

			GameSettings.Global.HasDisplayedBlockHelpOnce = false;
			GameSettings.Global.HasDisplayedGameModeHelpOnce = new List<byte>();
			GameSettings.Global.HasDisplayedFinalHelpOnce = false;

			base.ClearUserData(_new_serviceid);
		}

		public override SharedClasses.SavedUserDataBase ActiveDataToSaveData()
		{
			SavedUserData savedata = new SavedUserData(GameSettings.Global.ServiceManager.LastServiceID);
            
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter mw = new BinaryWriter(ms))
            {
				ms = null;
                bool filler = false;
                WriteActiveUserData(mw, ref filler);
                mw.BaseStream.Position = 0;
                using (BinaryReader mr = new BinaryReader(mw.BaseStream))
                {
                    savedata.ReadData(mr, -1);
                }
            }
            if(ms != null) ms.Dispose();
            
            return savedata;
        }

		protected override void restartUserScreen(bool _onlyIfOpen)
		{
			ScreenManagerBase scManager = TKara.GameSettings.Global.GetScreenManager();
            if (!_onlyIfOpen || scManager.ContainsScreen(typeof(UserHomeScreen)))
            {
                scManager.ExitScreens_OfType(typeof(UserHomeScreen));
                if (scManager.ContainsScreen(typeof(CommonMsgScreenBase)))
                    scManager.AddScreenBelowTop(new UserHomeScreen());
                else
                    scManager.AddScreen(new UserHomeScreen());
            }
		}
		protected override void mergeUserFiles(string _from_serviceid, string _to_serviceid)
		{
			if (_from_serviceid == null) _from_serviceid = "";
			if (_to_serviceid == null) _to_serviceid = "";
			if (_to_serviceid == _from_serviceid) return;
			ClearSavedPuzzleCache();
			try
			{
				List<string> puzzleList = new List<string>();
				
				for (int gm = 0; gm < 3; gm++)
				{
					puzzleList.Add("_" + ((GameMode)gm).ToString());
				}

				for (int c = 0; c < GameSettings.Global.CampaignMapList.Length; c++)
				{
					if (GameSettings.Global.CampaignMapList.Length > c && GameSettings.Global.CampaignMapList[c] != null)
					{
						for (int s = 0; s < GameSettings.Global.CampaignMapList[c].Length; s++)
						{
							puzzleList.Add("_" + GameSettings.Global.CampaignMapList[c][s].name);
						}
					}
				}


				StorageContainerUniversal storageContainerS = new StorageContainerUniversal(savePath);


				try
				{
					PuzzleList localPuzzleList = new PuzzleList(TKara.TeakGame.screenManager.Content, storageContainerS, _from_serviceid, "PuzzleList");
					if (localPuzzleList != null && localPuzzleList.PuzzleItems != null)
					{
						for (int index = 0; index < localPuzzleList.PuzzleItems.Count; index++)
						{
							if (localPuzzleList.PuzzleItems[index] != null && localPuzzleList.PuzzleItems[index].Name != null &&
								(localPuzzleList.PuzzleItems[index].BestMedal > 0 || (localPuzzleList.PuzzleItems[index].Completed != null && localPuzzleList.PuzzleItems[index].Completed.Length > 0)))
							{
								puzzleList.Add("_" + localPuzzleList.PuzzleItems[index].Name);
							}
						}
					}

					localPuzzleList = new PuzzleList(TKara.TeakGame.screenManager.Content, storageContainerS, _from_serviceid, InAppPurchaseType.puzzlepack1.ToString());
					if (localPuzzleList != null && localPuzzleList.PuzzleItems != null)
					{
						for (int index = 0; index < localPuzzleList.PuzzleItems.Count; index++)
						{
							if (localPuzzleList.PuzzleItems[index] != null && localPuzzleList.PuzzleItems[index].Name != null &&
								(localPuzzleList.PuzzleItems[index].BestMedal > 0 || (localPuzzleList.PuzzleItems[index].Completed != null && localPuzzleList.PuzzleItems[index].Completed.Length > 0)))
							{
								puzzleList.Add("_" + localPuzzleList.PuzzleItems[index].Name);
							}
						}
					}
				}
				catch { }

				string extention = ".data";
				foreach (string puzzle in puzzleList)
				{
					if (puzzle != null)
					{
						string from_filepath = savePath + _from_serviceid + puzzle + extention;
						string to_filepath = savePath + _to_serviceid + puzzle + extention;
						try
						{
							bool overwrite = false;
							storageContainerS.CopyFile(from_filepath, to_filepath, overwrite, supportsRoamingSettings);
						}
						catch
						{
						}
					}
				}
				storageContainerS.Dispose();
			}
			catch { }
        }
		protected override SavedUserDataBase mergeUserData(SavedUserDataBase _data_from, SavedUserDataBase _data_to, string _to_serviceid)
		{
			if (_data_from != null) _data_from.ServiceId = _to_serviceid;
			if (_data_to != null) _data_to.ServiceId = _to_serviceid;
			if (_data_to == null) return _data_from;
			if (_data_from == null) return _data_to;
			SavedUserData data_from = (SavedUserData)_data_from;
            SavedUserData data_to = (SavedUserData)_data_to;
			SavedUserData data_new = data_from;

			data_new.displayhelp = data_from.displayhelp || data_to.displayhelp;
			if(data_new.scores == null || data_new.scores.Length < 3) data_new.scores = new List<ScoreboardEntry>[3];

			for (int difi = 0; difi < 3; difi++)
			{
				if (data_to.scores != null && data_to.scores.Length > difi) 
					if (data_new.scores[difi] == null) data_new.scores[difi] = data_to.scores[difi];
					else if (data_to.scores[difi] != null) data_new.scores[difi].AddRange(data_to.scores[difi]);
			}

			if (data_new.planethelp_s == null || data_new.planethelp_s.Length == 0)
			{
				data_new.planethelp_s = data_to.planethelp_s;
			}
			else
			{
				if (data_to.planethelp_s != null && data_to.planethelp_s.Length > 0)
				{
					List<SavedUserData.PlanetHelp> displayhelp_s = new List<SavedUserData.PlanetHelp>(data_new.planethelp_s);
					foreach (SavedUserData.PlanetHelp ph in data_to.planethelp_s)
					{
						if (ph.hasdisplayed)
						{
							try
							{
								displayhelp_s.RemoveAll(x => x.name == ph.name);
								displayhelp_s.Add(ph);
							}
							catch { }
						}
					}
					data_new.planethelp_s = displayhelp_s.ToArray();
				}
			}

			if (data_new.planet_s == null || data_new.planet_s.Length == 0)
			{
				data_new.planet_s = data_to.planet_s;
			}
			else
			{
				if (data_to.planet_s != null && data_to.planet_s.Length > 0)
				{
					List<SavedUserData.Planet> planet_s = new List<SavedUserData.Planet>(data_new.planet_s);
					foreach (SavedUserData.Planet p in data_to.planet_s)
					{
						int star_num = -2;
						if (p.name != null)
						{
							foreach (SavedUserData.Planet lgp in data_new.planet_s)
							{
								if (lgp.name == p.name)
								{
									star_num = lgp.bestStars;
									break;
								}
							}

							if (star_num == -2) planet_s.Add(p);
							else if (star_num < p.bestStars)
							{
								try
								{
									planet_s.RemoveAll(x => x.name == p.name);
									planet_s.Add(p);
								}
								catch { }
							}
						}
					}
					data_new.planet_s = planet_s.ToArray();
				}
			}

			if (data_new.sp_wait == null || data_new.sp_wait.Length == 0)
			{
				data_new.sp_wait = data_to.sp_wait;
			}
			else
			{
				if (data_to.sp_wait != null && data_to.sp_wait.Length > 0)
				{
					List<SavedUserData.SPData_wait> sharewaitdate_s = new List<SavedUserData.SPData_wait>(data_new.sp_wait);
					sharewaitdate_s.AddRange(data_to.sp_wait);
					data_new.sp_wait = sharewaitdate_s.ToArray();
				}
			}

			if (data_new.sp_data == null || data_new.sp_data.Length == 0)
			{
				data_new.sp_data = data_to.sp_data;
			}
			else
			{
				if (data_to.sp_data != null && data_to.sp_data.Length > 0)
				{
					List<SavedUserData.SPData> sp_data = new List<SavedUserData.SPData>(data_new.sp_data);
					sp_data.AddRange(data_to.sp_data);
					data_new.sp_data = sp_data.ToArray();
				}
			}

			data_new.help_hdbho = data_from.help_hdbho || data_to.help_hdbho;
			data_new.help_hdfho = data_from.help_hdfho || data_to.help_hdfho;
			List<byte> chdgho = data_new.help_hdgho != null ? new List<byte>(data_new.help_hdgho) : new List<byte>();
			int gamemodecnt_to = data_to.help_hdgho != null ? data_to.help_hdgho.Length : 0;
			for (int i = 0; i < gamemodecnt_to; i++)
			{
				if (!chdgho.Contains(data_to.help_hdgho[i])) chdgho.Add(data_to.help_hdgho[i]);
			}
			data_new.help_hdgho = chdgho.Count > 0 ? chdgho.ToArray() : null;


			return data_new;
		}



		public void RefreshPlanetStars()
		{
			for (int c = 0; c < GameSettings.Global.CampaignMapList.Length; c++)
			{
				if (GameSettings.Global.CampaignMapList.Length > c && GameSettings.Global.CampaignMapList[c] != null)
				{
					GameSettings.Global.CampaignPlanets[c].nrOfStars = 0;
					for (int i = 0; i < GameSettings.Global.CampaignMapList[c].Length; i++)
					{
						if (GameSettings.Global.CampaignMapList[c].Length > i && GameSettings.Global.CampaignMapList[c][i].bestStars > 0)
							GameSettings.Global.CampaignPlanets[c].nrOfStars += GameSettings.Global.CampaignMapList[c][i].bestStars;
					}
				}
			}
		}

		public void LoadSavedChallengePuzzles()
		{
			if (GameSettings.Global.GlobalServicesManager.UseChallenges && GameSettings.Global.GlobalServicesManager.Challenges_MyTurn != null && GameSettings.Global.GlobalServicesManager.Challenges_MyTurn.Length > 0)
			{
				string userid = GameSettings.Global.ServiceManager.LastServiceID_nonnull;

				StorageContainerUniversal storageContainerS = new StorageContainerUniversal(savePath);
				
				foreach (SolneRix.MinetixGamesServiceReference.ChallengeData cd in GameSettings.Global.GlobalServicesManager.Challenges_MyTurn)
				{
					string puzzlename = null;
					puzzlename = cd.challengeID.ToString() + "_challenge";
					string puzzlename_t = userid + "_" + puzzlename;
					if (!SavedPuzzles.ContainsKey(puzzlename_t))
					{
						SavedPuzzleBinary savedPuzzle = new SavedPuzzleBinary(storageContainerS, puzzlename, userid, SaveFileType.ScoreAttack);
						if(savedPuzzle.Loaded) SavedPuzzles.Add(userid + "_" + puzzlename, savedPuzzle);
					}
				}
			}
			if (GameSettings.Global.GlobalServicesManager.Challenges_Completed != null)
			{

				if (!TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.IChallangeYou) ||
					!TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.Challenger))
				{
					int count = 0;
					for (int i = 0; i < GameSettings.Global.GlobalServicesManager.Challenges_Completed.Length; i++)
					{

						if (GameSettings.Global.GlobalServicesManager.Challenges_Completed[i].isWinner) count++;
					}

					if (count >= 1 && !TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.IChallangeYou))
						TKara.ScreenManager.AchievementManager.Add(AchievementType.IChallangeYou);
					if (count >= 10 && !TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.Challenger))
						TKara.ScreenManager.AchievementManager.Add(AchievementType.Challenger);
				}
			}
		}

		protected override void LoadSettingsComplete()
		{
			base.LoadSettingsComplete();
		}
		protected override void LoadUserDataComplete(SavedUserDataBase _loadedData, bool _setasactive)
		{
			base.LoadUserDataComplete(_loadedData, _setasactive);
		}
		
		/// <summary>
		/// Reads the saved boards of the three score attack modes, so playing a mode again goes on
		/// from its board.
		/// </summary>
		public void LoadGameModeProgress()
		{
			string userid = GameSettings.Global.ServiceManager.LastServiceID_nonnull;
			for (int gm = 0; gm < 3; gm++)
			{
				string puzzlename = ((GameMode)gm).ToString();
				if (!SavedPuzzles.ContainsKey(userid + "_" + puzzlename))
				{
					SavedPuzzleBinary savedPuzzle = new SavedPuzzleBinary(null, puzzlename, userid, SaveFileType.TroubleBlock);
					if (savedPuzzle.Loaded) SavedPuzzles.Add(userid + "_" + puzzlename, savedPuzzle);
				}
			}
		}


		#region load save puzzle

		[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
		[System.Reflection.Obfuscation(Feature = "properties renaming")]
		public class PuzzleListLoadedEventArgs : EventArgs
		{
			public PuzzleList puzzleList;
			public string puzzleListName;
		}

		public event EventHandler<PuzzleListLoadedEventArgs> PuzzleListLoaded;
		
		public void LoadPuzzleListRequest(bool now, string _listName, ContentManager _contentManager)
		{
			LoadingPuzzleList = true;
			if (now)
				Load(_listName, _contentManager);
			else
				new System.Threading.Thread(delegate()
				{

					Load(_listName, _contentManager);
				}).Start();
		}

		private bool Load(string _listName, ContentManager _contentManager)
		{
			bool errorOccurred = false;
			StorageContainerUniversal storageContainerS = null;

			try
			{
				storageContainerS = new StorageContainerUniversal(savePath);
				string serviceid = GameSettings.Global.ServiceManager.LastServiceID_nonnull;

				PuzzleList puzzleList = new PuzzleList(_contentManager, storageContainerS, serviceid, _listName);


				if (PuzzleListLoaded != null && puzzleList != null)
				{
					PuzzleListLoaded(this, new PuzzleListLoadedEventArgs() { puzzleList = puzzleList, puzzleListName = _listName });
				}

			}
			catch
			{
				errorOccurred = true;
			}
			if (storageContainerS != null) storageContainerS.Dispose();
			LoadingPuzzleList = false;

			return !errorOccurred;
		}

		public SavedPuzzleBinary LoadCampaignPuzzle(string puzzleName)
		{
			
			SavedPuzzleBinary result = null;
			if (SavedPuzzles.ContainsKey(GameSettings.Global.ServiceManager.LastServiceID_nonnull + "_" + puzzleName))
			{
				result = SavedPuzzles[GameSettings.Global.ServiceManager.LastServiceID_nonnull + "_" + puzzleName];
			}
			else
			{
				StorageContainerUniversal storageContainerS = new StorageContainerUniversal(savePath);
				string serviceid = GameSettings.Global.ServiceManager.LastServiceID_nonnull;
				result = new SavedPuzzleBinary(storageContainerS, puzzleName, serviceid, GameSettings.winCondition == WinCondition.WinOnPieceCount ? SaveFileType.Campaign : SaveFileType.ScoreAttack);
				if (result.Loaded) SavedPuzzles.Add(serviceid + "_" + puzzleName, result);
			}
			return result;
		}
		#endregion
	}
}
