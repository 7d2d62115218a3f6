/*
 * Plays the game's sound: one looping background track with fades and volume ramps between levels,
 * one-shot effects, and commentary lines picked at random and held back by cooldown timers.
 * LoadContent must run before any play call, because it fills the voice and background tables.
 * Update must run every frame, because it drives every fade and ramp and counts down the voice
 * timers. The background state works as a small machine. A requested index that differs from the
 * playing one means fade out and swap; a positive totalFadeTime means fade in; and a changeVolume
 * at or above zero means ramp toward a target.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Fart
{
    public class SoundManager
    {
        /// <summary>
        /// Indexes into Sfxs, which NUM_SFX sizes.
        /// </summary>
        public const int NUM_SFX = 2;
        public const int SFX_BATTLE = 0;
        public const int SFX_BOMB = 1;

        /// <summary>
        /// Indexes into voiceParts and numVoices; each part is a group of lines from which
        /// PlayVoice picks one.
        /// </summary>
        public const int PART_WELCOME1 = 0;
        public const int PART_WELCOME2 = 1;
        public const int PART_GOOD = 2;
        public const int PART_BAD = 3;
        public const int PART_TRIAL = 4;
        public const int PART_OVERGOOD = 5;
        public const int PART_OVERBAD = 6;
        public const int NUM_PARTS = 7;

        public const int NUM_CROWDSOUNDS = 2;

        /// <summary>
        /// Background tracks, addressed with a 1-based index, so index 3 plays background[2].
        /// </summary>
        private SoundEffect[] background = new SoundEffect[3];

        /// <summary>
        /// Null when nothing plays or after ClearBackGround; the next PlayBackground then starts
        /// its track at once instead of fading.
        /// </summary>
        private SoundEffectInstance playingBackground;
        public int playingBackIdx;
        /// <summary>
        /// While this differs from playingBackIdx, CheckBackgroundFade fades the current track out
        /// and then swaps to this one.
        /// </summary>
        private int requestedBackIdx;
        /// <summary>
        /// Seconds left of the running fade; -1 together with totalFadeTime -1 means no fade runs.
        /// </summary>
        private float currFadetime;
        private float totalFadeTime;
        /// <summary>
        /// Level the swapped-in track fades up to after a fade-out.
        /// </summary>
        private float requestedVolume;
        private float playingVolume;
        /// <summary>
        /// Target of a gradual ramp, or -1 for none; it is acted on only when no fade runs.
        /// </summary>
        private float changeVolume;

        /// <summary>
        /// Ramp rate in volume per second.
        /// </summary>
        private float fadeSpeed;

        private SoundEffect[] sfxs = new SoundEffect[NUM_SFX];

        public SoundEffect[] Sfxs
        {
            get { return sfxs; }
            set { sfxs = value; }
        }


        /// <summary>
        /// One array per part, with its length kept in numVoices so PlayVoice can pick an index.
        /// </summary>
        private SoundEffect[][] voiceParts = new SoundEffect[NUM_PARTS][];
        private int[] numVoices = new int[NUM_PARTS];

        private SoundEffect[] crowdSounds = new SoundEffect[NUM_CROWDSOUNDS];

        /// <summary>
        /// Seconds before an ordinary comment may play again; suddenVoiceCountdown is the shorter
        /// hold that also blocks end-of-game lines.
        /// </summary>
        float voiceCountdown;
        float suddenVoiceCountdown;

        public SoundManager()
        {
            voiceCountdown = 0;
            playingBackIdx = 0;
            requestedBackIdx = 0;
            currFadetime = -1;
            totalFadeTime = -1;
            playingVolume = 0.6f;
            requestedVolume = 0.6f;
            changeVolume = -1;
            fadeSpeed = 0.2f;
        }

        public SoundEffectInstance PlayingBackground
        {
            get { return playingBackground; }
        }

        /// <summary>
        /// Sets each part's count and then sizes and fills its array to match, so numVoices and
        /// voiceParts stay in step. All assets load through TheGame.Content, whose names start with
        /// "Content/".
        /// </summary>
        public void LoadContent()
        {
            // voice parts
            numVoices[PART_WELCOME1] = 1; // one overall
            voiceParts[PART_WELCOME1] = new SoundEffect[numVoices[PART_WELCOME1]];
            voiceParts[PART_WELCOME1][0] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/welcome");

            numVoices[PART_WELCOME2] = 3; // three overall
            voiceParts[PART_WELCOME2] = new SoundEffect[numVoices[PART_WELCOME2]];
            voiceParts[PART_WELCOME2][0] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/last minute prepartations");
            voiceParts[PART_WELCOME2][1] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/top class competitor");
            voiceParts[PART_WELCOME2][2] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/all warmed up");

            numVoices[PART_GOOD] = 14;
            voiceParts[PART_GOOD] = new SoundEffect[numVoices[PART_GOOD]];
            voiceParts[PART_GOOD][0] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/look at him go");
            voiceParts[PART_GOOD][1] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/tears");
            voiceParts[PART_GOOD][2] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/a stinker");
            voiceParts[PART_GOOD][3] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/aim high");
            voiceParts[PART_GOOD][4] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/better out");
            voiceParts[PART_GOOD][5] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/blanket");
            voiceParts[PART_GOOD][6] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/he did it");
            voiceParts[PART_GOOD][7] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/international level");
            voiceParts[PART_GOOD][8] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/keep pushing");
            voiceParts[PART_GOOD][9] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/keep trying");
            voiceParts[PART_GOOD][10] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/pump");
            voiceParts[PART_GOOD][11] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/sphincter");
            voiceParts[PART_GOOD][12] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/squeeze");
            voiceParts[PART_GOOD][13] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/squueeze it out");

            numVoices[PART_BAD] = 7;
            voiceParts[PART_BAD] = new SoundEffect[numVoices[PART_BAD]];
            voiceParts[PART_BAD][0] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/barely squueaking");
            voiceParts[PART_BAD][1] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/call that a fart");
            voiceParts[PART_BAD][2] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/effort");
            voiceParts[PART_BAD][3] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/get on");
            voiceParts[PART_BAD][4] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/my gran");
            voiceParts[PART_BAD][5] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/next");
            voiceParts[PART_BAD][6] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/strugglin");

            numVoices[PART_TRIAL] = 1;
            voiceParts[PART_TRIAL] = new SoundEffect[numVoices[PART_TRIAL]];
            voiceParts[PART_TRIAL][0] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/buy the full version");

            numVoices[PART_OVERGOOD] = 3;
            voiceParts[PART_OVERGOOD] = new SoundEffect[numVoices[PART_OVERGOOD]];
            voiceParts[PART_OVERGOOD][0] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/its all over");
            voiceParts[PART_OVERGOOD][1] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/proud mum");
            voiceParts[PART_OVERGOOD][2] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/the look on his face");

            numVoices[PART_OVERBAD] = 3;
            voiceParts[PART_OVERBAD] = new SoundEffect[numVoices[PART_OVERBAD]];
            voiceParts[PART_OVERBAD][0] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/let down");
            voiceParts[PART_OVERBAD][1] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/more curry");
            voiceParts[PART_OVERBAD][2] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/not olympics");

            background[0] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Crowd0");
            background[1] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Crowd1");
            background[2] = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/TitleMusic");
        }

        /// <summary>
        /// The playing track moves toward vol at spd per second, but only once no fade is running.
        /// For example, from 0.6 to 0.2 at 0.2 per second takes two seconds.
        /// </summary>
        public void ChangeVolume(float vol, float spd)
        {
            float volTweak = 1.0f;
            vol = vol * volTweak;
            fadeSpeed = spd;
            // An equal volume drops any earlier pending target, so the volume stays put.
            if (playingVolume != vol)
            {
                changeVolume = vol;
            }
            else
            {
                changeVolume = -1;
            }
        }


        /// <summary>
        /// The effect plays once at the given volume, with no pitch shift and centred pan.
        /// </summary>
        public void PlaySFX(int effect, float vol)
        {
            if (FartGame.SOUND_OFF)
            {
                return;
            }

            float volTweak = 1.0f;
            vol = vol * volTweak;
            Sfxs[effect].Play(vol, 0.0f, 0.0f); // volume, pitch, pan
        }

        /// <summary>
        /// There are three cases. The same track only ramps its volume; another track fades the
        /// current one out before a swap; and with no track, one starts at once.
        /// </summary>
        public void PlayBackground(int idx, float fadetime, float vol, bool loop)
        {
            float volTweak = 1.0f;
            vol = vol * volTweak;

            // Returning before any state changes leaves playingBackground null, so
            // CheckBackgroundFade does nothing either.
            if (FartGame.SOUND_OFF)
            {
                return;
            }

            if (playingBackground != null)
            {
                // if we're already playing the same file, just update the volume
                if (idx == playingBackIdx)
                {
                    // A cancelled fade may have left the track part way, so the ramp starts from
                    // the volume it plays at now.
                    playingVolume = playingBackground.Volume;
                    if (playingVolume != vol)
                    {
                        changeVolume = vol;
                    }
                    else
                    {
                        changeVolume = -1;
                    }
                    // With both fade times cleared, CheckBackgroundFade goes straight to the ramp
                    // branch. For example, title music at 1.0 asked for again at 0.6 ramps down at
                    // fadeSpeed.
                    totalFadeTime = -1;
                    currFadetime = totalFadeTime;
                    requestedBackIdx = idx;
                    return;
                }
                else
                {
                    // Nothing starts here. CheckBackgroundFade fades the current track out over
                    // fadetime seconds and then swaps it; the swapped-in track is looped whatever
                    // loop says.
                    totalFadeTime = fadetime;
                    currFadetime = fadetime;
                    requestedVolume = vol;
                    requestedBackIdx = idx;
                    return;
                }
            }
            
            // Subtracting one maps the 1-based idx to the array.
            playingBackground = background[idx - 1].CreateInstance();
            playingBackground.IsLooped = loop;
            playingBackground.Play();
            requestedBackIdx = idx;
            playingBackIdx = idx;
            playingVolume = vol;
            totalFadeTime = fadetime;
            currFadetime = fadetime;
            // With a positive fadetime, the track starts silent and the fade-in branch raises it
            // to vol.
            if (fadetime > 0)
            {
                playingBackground.Volume = 0.0f;
            }
            else
            {
                playingBackground.Volume = vol;
            }
        }

        public void PlayIntro(int idx)
        {
        }

        /// <summary>
        /// Each frame, one of three branches runs, in this priority: pending swap, then fade-in,
        /// then ramp.
        /// </summary>
        public void CheckBackgroundFade(GameTime gameTime)
        {
            if (FartGame.SOUND_OFF)
            {
                return;
            }
            if (playingBackground == null)
            {
                return;
            }

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The fade-out drops the volume linearly to zero. For example, playingVolume 0.6 with
            // 0.25 of 1.0 seconds left gives 0.15.
            if (requestedBackIdx != playingBackIdx)
            {
                currFadetime -= dt;
                if (currFadetime < 0)
                {
                    // The old instance is stopped and disposed before the new one is made, so only
                    // one track sounds at a time.
                    playingBackground.Stop();
                    playingBackground.Dispose();
                    playingBackground = background[requestedBackIdx - 1].CreateInstance();
                    playingBackground.IsLooped = true;
                    // The new track starts near silence and then goes through the fade-in branch
                    // up to requestedVolume.
                    playingBackground.Volume = 0.00001f;
                    playingBackground.Play();
                    playingBackIdx = requestedBackIdx;
                    playingVolume = requestedVolume;
                    totalFadeTime = -1;
                    changeVolume = -1;

                    // Track 1 fades in over two seconds and every other track over half a second;
                    // PlayBackground's fadetime only sets the fade-out.
                    if (requestedBackIdx == 1)
                    {
                        totalFadeTime = 2.0f;
                    }
                    else
                    {
                        totalFadeTime = 0.5f;
                    }
                    currFadetime = totalFadeTime;
                }
                else
                {
                    playingBackground.Volume = playingVolume * currFadetime / totalFadeTime;
                }
            }
            else if (totalFadeTime > 0)
            {
                // The fade-in raises the volume in proportion to elapsed time. For example, 0.5 of
                // 2.0 seconds left at playingVolume 0.6 gives 0.45.
                currFadetime -= dt;
                if (currFadetime < 0)
                {
                    // Once time runs out, the exact target is set, because the last ratio may fall
                    // short of it.
                    playingBackground.Volume = playingVolume;
                    totalFadeTime = -1;
                    currFadetime = totalFadeTime;
                }
                else
                {
                    playingBackground.Volume = playingVolume * (totalFadeTime - currFadetime) / totalFadeTime;
                }
            }
            else
            {
                // Each frame moves the volume by at most fadeSpeed times dt, about 0.0033 at 0.2
                // per second and 60 fps. When the gap left is smaller than one step, it snaps to
                // the target and clears changeVolume.
                if (changeVolume >= 0)
                {
                    float diff = changeVolume - playingVolume;
                    float speedDiff = fadeSpeed * dt;
                    if (diff < speedDiff && diff > -speedDiff)
                    {
                        playingVolume = changeVolume;
                        changeVolume = -1;
                    }
                    else
                    {
                        if (diff < 0)
                        {
                            diff = -speedDiff;
                        }
                        else
                        {
                            diff = speedDiff;
                        }
                    
                        playingVolume += diff;
                    }
                    playingBackground.Volume = playingVolume;
                }
            }
        }

        /// <summary>
        /// The track indices stay unchanged, and the null instance makes the next PlayBackground
        /// start its track at once.
        /// </summary>
        public void ClearBackGround()
        {
            if (playingBackground != null)
            {
                playingBackground.Stop();
                playingBackground.Dispose();
                playingBackground = null;
            }
        }

        /// <summary>
        /// Any part can play on the next PlayVoice.
        /// </summary>
        public void ClearVoiceTimers()
        {
            voiceCountdown = 0;
            suddenVoiceCountdown = 0;
        }

        /// <summary>
        /// Caps both holds at six seconds, so a 60-second hold left by an end-of-game line shortens
        /// without being cancelled.
        /// </summary>
        public void ReduceVoiceTimers()
        {
            if (voiceCountdown > 6)
            {
                voiceCountdown = 6;
            }
            if (suddenVoiceCountdown > 6)
            {
                suddenVoiceCountdown = 6;
            }
        }

        public void Update(GameTime gameTime)
        {
            // fade the background sounds
            CheckBackgroundFade(gameTime);

            // count down voice
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Every PlayVoice sets suddenVoiceCountdown no higher than voiceCountdown, so stopping
            // both when voiceCountdown runs out leaves no sudden hold behind.
            if (voiceCountdown > 0)
            {
                voiceCountdown -= dt;
                suddenVoiceCountdown -= dt;
            }
        }

        public void PlayVoice(int part)
        {
            if (FartGame.COMENTRY_OFF)
            {
                return;
            }

            // While voiceCountdown runs, ordinary parts are dropped. The over and trial parts may
            // still cut in once suddenVoiceCountdown is spent, for example four seconds after an
            // ordinary line.
            if (voiceCountdown > 0)
            {
                if (suddenVoiceCountdown > 0)
                {
                    return;
                }
                // allow "uh oh" sounds
                if (part != PART_OVERBAD && part != PART_OVERGOOD && part != PART_TRIAL)
                {
                    return;
                }
            }
            float vol = 1.0f;
            // Next(n) returns 0 to n-1, so the index stays inside the part's array.
            int idx = FartGame.GeneralRandom.Next(numVoices[part]);
            voiceParts[part][idx].Play(vol,0.0f,0.0f);

            // The welcome line holds 8 seconds with a 4-second sudden hold. End-of-game and trial
            // lines hold a minute on both timers, and other lines hold 6 to 16 seconds at random
            // with a 4-second sudden hold.
            if (part == PART_WELCOME1)
            {
                voiceCountdown = 8;
                suddenVoiceCountdown = 4;
            }
            else if (part == PART_OVERBAD || part == PART_OVERGOOD || part == PART_TRIAL)
            {
                voiceCountdown = 60;
                suddenVoiceCountdown = 60;
            }
            else
            {
                voiceCountdown = 6+10 * (float)FartGame.GeneralRandom.NextDouble();
                suddenVoiceCountdown = 4;
            }
        }
    }
}
