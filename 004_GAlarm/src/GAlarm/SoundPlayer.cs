/*
 * Plays a playlist through one of two backends, WMPlayer or SNDPlayer. The constructor tries
 * WMPlayer and falls back to SNDPlayer if that throws, and IsWMP then decides which backend each
 * call forwards to. NextIndex chooses songs sequentially or randomly, records each new choice in a
 * history list, and moves a cursor through it. This lets PrevSong step back and NextSong replay
 * forward through the history before new songs are chosen. Both backends' NextSong events call
 * NextSong, so the next track starts when the backend raises that event.
 */
using System;

namespace GAlarm
{
	public class SoundPlayer : IDisposable
	{
        /// <summary>
        /// Both sleep settings are forwarded to whichever backend is active.
        /// </summary>
        public bool DoSleep { get { if (IsWMP) return wmp.DoSleep; else return snd.DoSleep; } }
        public int SleepTick { get { if (IsWMP) return wmp.SleepTick; else return snd.SleepTick; } set { if (IsWMP) wmp.SleepTick = value; else snd.SleepTick = value; } }

        private WMPlayer wmp = null;
        private SNDPlayer snd = null;
        public bool IsWMP = true;
        public System.Collections.ArrayList PlayList = new System.Collections.ArrayList();
        public bool RandomPlay = false;
        public bool IsPaused = false;
        /// <summary>
        /// Index -1 means nothing has been chosen yet; the first NextIndex call picks the starting
        /// song.
        /// </summary>
        private int Index = -1;
        /// <summary>
        /// PlayedIndex is the full history of chosen playlist indices; CurPlayedIndex holds only
        /// the random picks of the current round.
        /// </summary>
        private System.Collections.ArrayList PlayedIndex = new System.Collections.ArrayList();
        private System.Collections.ArrayList CurPlayedIndex = new System.Collections.ArrayList();
        /// <summary>
        /// Cursor into PlayedIndex, -1 before the first song; it trails the end of the history
        /// after PrevSong.
        /// </summary>
        private int CurPrevIndex = -1;

        public SoundPlayer()
        {
            try
            {
                wmp = new WMPlayer();
                wmp.NextSong += new WMPlayer.NextSongHandler(wmp_NextSong);
            }
            catch (Exception ex)
            {
                // Any failure creating WMPlayer switches permanently to SNDPlayer for this
                // instance.
                Debug.W("Snd", "wmp not supported!");
                Debug.W("Snd", ex);
                wmp = null;
                IsWMP = false;
                snd = new SNDPlayer();
                snd.NextSong += new SNDPlayer.NextSongHandler(snd_NextSong);
            }
        }

        private void snd_NextSong()
        {
            NextSong();
        }

        private void wmp_NextSong()
        {
            NextSong();
        }

        private bool Play(string File)
        {
            if (IsWMP) return wmp.Play(File);
            else return snd.Play(File);
        }

        public string GetSongDuration()
        {
            if (IsWMP) return wmp.GetSongDuration();
            return "n.a.";
        }
		
        public string GetCurrentPosition()
        {
            if (IsWMP) return wmp.GetCurrentPosition();
            return "n.a.";
        }
	
        /// <summary>
        /// For SNDPlayer a paused song counts as not playing; WMPlayer's answer is returned as is.
        /// </summary>
        public bool Playing()
        {
            if (IsWMP) return wmp.Playing();
            else return (snd.Playing() && !IsPaused);
        }

        private bool IsPlaying()
        {
            if (IsWMP) return wmp.Playing();
            else return snd.IsPlaying;
        }

        public void PlayPause()
        {
            // With nothing playing and no pause in effect this starts the next song; otherwise it
            // toggles pause on the active backend.
            if (!this.IsPlaying() && !IsPaused)
            {
                Debug.W("snd", "PlayPauseNextSong");
                NextSong();
            }
            else
            {
                if (!IsPaused)
                {
                    IsPaused = true;
                    if (IsWMP) wmp.Pause();
                    else snd.Pause();
                }
                else
                {
                    if (IsWMP)
                        wmp.UnPause();
                    else snd.UnPause();
                    IsPaused = false;
                }
            }
        }

        public int ReadVolume()
        {
            if (IsWMP) return wmp.ReadVolume();
            else return 100;
        }

        public void NewVolume(int i)
        {
            if (IsWMP) wmp.NewVolume(i);
        }

        private void CheckPlaylist()
        {
            // Once the round covers the whole playlist it is cleared; without this the random
            // reroll loop in NextIndex could never find an unused index.
            if (CurPlayedIndex.Count >= PlayList.Count) CurPlayedIndex.Clear();
        }

        public string NextIndex()
        {
            CheckPlaylist();
            string EnqFileName = "";
            if (Index == -1)
            {
                if (RandomPlay)
                {
                    // A random first pick is recorded in both lists; a sequential first pick is
                    // recorded only in the history.
                    System.Random rnd = new System.Random();
                    Index = rnd.Next(0, PlayList.Count);
                    object currplaying = PlayList[Index];
                    string EnqueFileName = currplaying.ToString();
                    CurPrevIndex++;
                    PlayedIndex.Add(Index);
                    CurPlayedIndex.Add(Index);
                    return EnqueFileName;
                }
                else
                {
                    Index = 0;
                    CurPrevIndex++;
                    PlayedIndex.Add(Index);
                    return PlayList[Index].ToString();
                }
            }
            else
            {
                // With the cursor at the end of the history a new song is chosen; otherwise the
                // cursor steps forward through songs already chosen, as after PrevSong.
                if (CurPrevIndex + 1 >= PlayedIndex.Count)
                {
                    if (RandomPlay == false)
                    {
                        // Sequential play wraps: with three songs, index 2 is followed by 0.
                        if (Index < PlayList.Count - 1)
                        {
                            Index += 1;
                            EnqFileName = PlayList[Index].ToString();
                        }
                        else
                        {
                            Index = 0;
                            EnqFileName = PlayList[0].ToString();
                        }
                    }
                    else
                    {
                        string prevs = "";
                        // Builds a delimited string of this round's picks; for picks {0, 2} it is
                        // "|0||2|".
                        for (int i = 0; i < CurPlayedIndex.Count; i++)
                        {
                            prevs = prevs + "|" + Convert.ToString((int)CurPlayedIndex[i]) + "|";
                        }

                        System.Random rnd = new System.Random();
                        Index = rnd.Next(0, PlayList.Count);
                        // Rerolls while the candidate appears delimited in that string: candidate
                        // 2 removes "|2|" and changes the string, so it rerolls, while candidate 1
                        // leaves it unchanged and is kept.
                        while (prevs.Replace("|" + Convert.ToString(Index) + "|", "") != prevs)
                        {
                            rnd = new System.Random();
                            Index = rnd.Next(0, PlayList.Count);
                        }

                        EnqFileName = PlayList[Index].ToString();
                        CurPlayedIndex.Add(Index);
                    }
                    CurPrevIndex++;
                    PlayedIndex.Add(Index);
                }
                else
                {
                    CurPrevIndex++;
                    // Replays from the history without adding a new entry.
                    EnqFileName = (string)PlayList[(int)PlayedIndex[CurPrevIndex]];
                }
                return EnqFileName;
            }
        }

        public void StopPlayback()
        {
            IsPaused = false;
            if (wmp != null) wmp.StopPlayback();
            if (snd != null) snd.StopPlayback();
        }

        public string NextSong()
        {
            Debug.W("Snd", "next");
            string EnqFileName = "";

            EnqFileName = NextIndex();
            if (EnqFileName != "")
            {
                // A failed play returns the file name; success and an empty name both return "",
                // so a non-empty result signals failure.
                if (!this.Play(EnqFileName))
                {
                    return EnqFileName;
                }
                // The track is shown and the pause flag cleared only after playback has started.
                Functions.DisplayTrack(EnqFileName);
                IsPaused = false;
            }
            return "";
        }

        public void PrevSong()
        {
            Debug.W("Snd", "prev");
            CurPrevIndex--;
            // Stepping back stops at the first song of the history.
            if (CurPrevIndex < 0) CurPrevIndex = 0;

            string EnqFileName = "";
            
            try
            {
                EnqFileName = (string)PlayList[(int)PlayedIndex[CurPrevIndex]];
            }
            catch
            {
                // An index past the end of the history, for example when nothing has been played
                // yet, falls through to NextSong from the end of the history.
                CurPrevIndex = PlayedIndex.Count - 1;
                NextSong();
                return;
            }
            
            if (EnqFileName != "")
            {
                if (Play(EnqFileName)==false)
                {
                    // A song that fails to play is skipped by stepping further back, down to the
                    // first song of the history.
                    if (CurPrevIndex > 0) PrevSong();
                    return;
                }
                Functions.DisplayTrack(EnqFileName);
                IsPaused = false;
            }
        }

        public void AddSong(string Song)
        {
            // Each pair of consecutive backslashes in the path is collapsed to one before storing.
            PlayList.Add(Song.Replace(@"\\", @"\"));
        }

        public int RemoveSong(string Song)
        {
            // Removes the first equal entry, if any, and returns how many songs remain.
            PlayList.Remove(Song);
            return PlayList.Count;
        }

        public void ClearList()
        {
            PlayList.Clear();
        }

        public void Dispose()
        {
            if (wmp != null) wmp.Dispose();
            // Fields are nulled after disposal, so a repeated Dispose does nothing.
            wmp = null;

            if (snd != null) snd.Dispose();
            snd = null;
        }
	}
}
