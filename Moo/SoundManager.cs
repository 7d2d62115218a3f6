/*
 * Plays randomly chosen commentary clips, one-shot effects and a single background track;
 * LoadContent must run before playback, and Update must run every frame. PlayBackground and
 * ChangeVolume only set target fields. CheckBackgroundFade, run from Update, then applies one of
 * three mechanisms each frame: fading the current track out and starting the requested one, fading
 * a newly started track in, or sliding toward a target volume at a fixed rate. Commentary is
 * rate-limited by two countdowns that PlayVoice sets and checks and Update decreases.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MooGame = Fart.FartGame;

namespace Moo
{
    public class SoundManager
    {
        public const int NUM_SFX = 2;
        public const int SFX_BATTLE = 0;
        public const int SFX_BOMB = 1;
        

        /// <summary>
        /// Indices into voiceParts and numVoices; the TRIAL, OVERGOOD and OVERBAD parts follow
        /// separate cooldown rules in PlayVoice.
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
        /// Background tracks are addressed from 1: PlayBackground and CheckBackgroundFade read
        /// background[idx - 1], so index 3 plays TitleMusic and index 0 is not valid.
        /// </summary>
        private SoundEffect[] background = new SoundEffect[3];
        SoundEffect[] sfxs = new SoundEffect[NUM_SFX];

        public SoundEffect[] Sfxs
        {
            get { return sfxs; }
            set { sfxs = value; }
        }
        private SoundEffectInstance playingBackground;
        public SoundEffectInstance PlayingBackground
        {
            get { return playingBackground; }
        }

        /// <summary>
        /// Track index of the instance now playing; while requestedBackIdx differs,
        /// CheckBackgroundFade is fading this one out.
        /// </summary>
        public int playingBackIdx;
        private int requestedBackIdx;
        /// <summary>
        /// Remaining and full length in seconds of the timed fade; -1 means no timed fade is
        /// running.
        /// </summary>
        private float currFadetime;
        private float totalFadeTime;
        /// <summary>
        /// Volume the next track is brought up to after a switch.
        /// </summary>
        private float requestedVolume;
        /// <summary>
        /// Volume the playing track is held at or sliding from, and the full level for timed fades.
        /// </summary>
        private float playingVolume;
        /// <summary>
        /// Target of the rate-based slide; -1 means no slide is pending.
        /// </summary>
        private float changeVolume;
        /// <summary>
        /// Slide rate in volume units per second.
        /// </summary>
        private float fadeSpeed;
        
        
        public SoundManager()
        {
            voiceCountdown = 0;
            playingBackIdx = 0;
            requestedBackIdx = 0;

            currFadetime = -1f;
            totalFadeTime = -1f;
            // With the default rate of 0.2, sliding from 0.6 to silence takes three seconds.
            playingVolume = 0.6f;
            requestedVolume = 0.6f;
            changeVolume = -1f;
            fadeSpeed = 0.2f;
            
        }

        private bool bLoaded = false;
        SoundEffect[][] voiceParts = new SoundEffect[NUM_PARTS][];
        int[] numVoices = new int[NUM_PARTS];
        SoundEffect[] crowdSounds = new SoundEffect[NUM_CROWDSOUNDS];

        public void LoadContent()
        {
            // voice parts

            numVoices[PART_WELCOME1] = 1;
            // numVoices[part] must equal the array length, since PlayVoice draws its random index
            // from it.
            voiceParts[PART_WELCOME1] = new SoundEffect[numVoices[PART_WELCOME1]];
            voiceParts[PART_WELCOME1][0] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/welcome");

            numVoices[PART_WELCOME2] = 2;
            voiceParts[PART_WELCOME2] = new SoundEffect[numVoices[PART_WELCOME2]];
            voiceParts[PART_WELCOME2][0] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/face the moosic");
            voiceParts[PART_WELCOME2][1] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/steaks are high");

            numVoices[PART_GOOD] = 12;
            voiceParts[PART_GOOD] = new SoundEffect[numVoices[PART_GOOD]];
            voiceParts[PART_GOOD][0] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/cream of herd");
            voiceParts[PART_GOOD][1] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/dairys");
            voiceParts[PART_GOOD][2] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/holy cow");
            voiceParts[PART_GOOD][3] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/look at her go");
            voiceParts[PART_GOOD][4] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/milkin");
            voiceParts[PART_GOOD][5] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/moosic to my ears2");
            voiceParts[PART_GOOD][6] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/mootiful");
            voiceParts[PART_GOOD][7] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/international level");
            voiceParts[PART_GOOD][8] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/no beef");
            voiceParts[PART_GOOD][9] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/real thing");
            voiceParts[PART_GOOD][10] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/she did it");
            voiceParts[PART_GOOD][11] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/udderly brill");

            numVoices[PART_BAD] = 6;
            voiceParts[PART_BAD] = new SoundEffect[numVoices[PART_BAD]];
            voiceParts[PART_BAD][0] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/cud");
            voiceParts[PART_BAD][1] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/gran");
            voiceParts[PART_BAD][2] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/gravy");
            voiceParts[PART_BAD][3] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/hoof");
            voiceParts[PART_BAD][4] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/moove over");
            voiceParts[PART_BAD][5] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/struggling");


            numVoices[PART_TRIAL] = 1;
            voiceParts[PART_TRIAL] = new SoundEffect[numVoices[PART_TRIAL]];
            voiceParts[PART_TRIAL][0] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/buy the ful summit");


            numVoices[PART_OVERGOOD] = 4;
            voiceParts[PART_OVERGOOD] = new SoundEffect[numVoices[PART_OVERGOOD]];
            voiceParts[PART_OVERGOOD][0] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/head held high");
            voiceParts[PART_OVERGOOD][1] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/her all");
            voiceParts[PART_OVERGOOD][2] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/highly amoosed");
            voiceParts[PART_OVERGOOD][3] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/uddery fantastic");


            numVoices[PART_OVERBAD] = 2;
            voiceParts[PART_OVERBAD] = new SoundEffect[numVoices[PART_OVERBAD]];
            voiceParts[PART_OVERBAD][0] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/let herself down");
            voiceParts[PART_OVERBAD][1] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voice/no olympics");




            // Crowd sound
            background[0] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Crowd0");
            background[1] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Crowd1");

            // TitleMusic sits at slot 2, so PlayBackground reaches it as index 3.
            background[2] = MooGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/TitleMusic");
        }

        /// <summary>
        /// Only sets the slide target and rate; CheckBackgroundFade applies the slide, and only
        /// when no track switch or timed fade is running. Example: ChangeVolume(0, 3) from 0.6
        /// moves 0.05 a frame at 60 frames per second and reaches 0 after 12 frames.
        /// </summary>
        public void ChangeVolume(float vol, float spd)
        {
            float volTweak = 1.0f;
            vol *= volTweak;
            fadeSpeed = spd;
            if (playingVolume != vol)
            {
                changeVolume = vol;
            }
            else
            {
                changeVolume = -1f;
            }
        }

		/// <summary>
		/// Returns silently when sound is off; effect must be a valid SFX_ index into Sfxs.
		/// </summary>
		public void PlaySFX(int effect, float vol)
		{
            if (MooGame.SOUND_OFF)
                return;

            float volTweak = 1.0f;
            vol *= volTweak;
            Sfxs[effect].Play(vol, 0, 0);
		}

        /// <summary>
        /// There are three cases. With nothing playing, it starts the track, silent at first if
        /// fadetime is positive so CheckBackgroundFade can fade it in. For the track already
        /// playing, it cancels any timed fade and slides to vol. For another track, it records the
        /// request and the old track fades out over fadetime. With MUSIC_OFF set, no state changes
        /// at all.
        /// </summary>
        public void PlayBackground(int idx, float fadetime, float vol, bool loop)
        {
            float volTweak = 1.0f;
            vol *= volTweak;

            if (MooGame.MUSIC_OFF)
            {
                return;
            }

            if (playingBackground != null)
            {
                if (idx == playingBackIdx)
                {
                    // A cancelled fade may have left the track part way, so the slide starts from
                    // the volume it plays at now.
                    playingVolume = playingBackground.Volume;
                    if (playingVolume != vol)
                    {
                        changeVolume = vol;
                    }
                    else
                    {
                        changeVolume = -1f;
                    }
                    totalFadeTime = -1;
                    currFadetime = totalFadeTime;
                    requestedBackIdx = idx;
                    return;
                }
                // The loop flag is not stored here, because CheckBackgroundFade always loops the
                // replacement track.
                totalFadeTime = fadetime;
                currFadetime = fadetime;
                requestedVolume = vol;
                requestedBackIdx = idx;
                return;
            }

            // The loop argument applies only to a track started on this path.
            playingBackground = background[idx-1].CreateInstance();
            playingBackground.IsLooped = loop;
            playingBackground.Play();
            requestedBackIdx = idx;
            playingBackIdx = idx;
            playingVolume = vol;
            totalFadeTime = fadetime;
            currFadetime = fadetime;
            if (fadetime > 0)
            {
                playingBackground.Volume = 0;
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
        /// The three branches are exclusive per frame and checked in priority order: a pending
        /// track switch, then a timed fade, then a volume slide. It checks SOUND_OFF, not
        /// MUSIC_OFF.
        /// </summary>
        public void CheckBackgroundFade(GameTime gameTime)
        {
            if (MooGame.SOUND_OFF)
                return;
            if (playingBackground == null)
                return;
            float deltaT = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (requestedBackIdx != playingBackIdx)
            {
                currFadetime = currFadetime - deltaT;
                if (currFadetime < 0)
                {
                    // Switch point: the old instance is disposed, and the requested track starts
                    // almost silent and looped with requestedVolume as its level; any pending
                    // slide is dropped.
                    playingBackground.Stop();
                    playingBackground.Dispose();
                    playingBackground = background[requestedBackIdx - 1].CreateInstance();
                    playingBackground.IsLooped = true;
                    playingBackground.Volume = 0.00001f;
                    playingBackground.Play();
                    playingBackIdx = requestedBackIdx;
                    playingVolume = requestedVolume;
                    totalFadeTime = -1f;
                    changeVolume = -1f;
                    // fade in other one now
                    if (requestedBackIdx == 1)
                    {
                        totalFadeTime = 2;
                    }
                    else
                    {
                        totalFadeTime = 0.5f;
                    }
                    // The fade-in lasts 2 seconds for track 1 and 0.5 seconds for the rest, and
                    // the timed-fade branch runs it from the next frame.
                    currFadetime = totalFadeTime;
                    return;
                }
                // The fade-out scales linearly with the time left. Example: playingVolume 0.6 and
                // totalFadeTime 2 with 0.5 seconds left give 0.15.
                playingBackground.Volume = playingVolume * (currFadetime) / (totalFadeTime);
                return;
            }
            // The fade-in branch also holds off any slide until the fade ends, unless
            // PlayBackground for the same track cancels it.
            if (totalFadeTime > 0)
            {
                currFadetime = currFadetime - deltaT;
                if (currFadetime < 0)
                {
                    // Ends at exactly playingVolume rather than the last computed fraction.
                    playingBackground.Volume = playingVolume;
                    totalFadeTime = -1f;
                    currFadetime = totalFadeTime;
                    return;
                }
                // Example: playingVolume 0.6 over 0.5 seconds with 0.2 seconds left gives 0.6 *
                // 0.3 / 0.5 = 0.36.
                playingBackground.Volume = playingVolume * (totalFadeTime - currFadetime) / (totalFadeTime);
                return;
            }
            if (changeVolume >= 0)
            {
                float diff = changeVolume - playingVolume;
                float change = fadeSpeed * deltaT;
                // Within one step of the target, the volume snaps to it and the slide ends;
                // otherwise it moves one full step toward it.
                if (diff < change && diff > -change)
                {
                    playingVolume = changeVolume;
                    changeVolume = -1f;
                }else{
                    if (diff < 0)
                    {
                        diff = -change;
                    }
                    else
                    {
                        diff = change;
                    }
                    playingVolume += diff;
                }
                playingBackground.Volume = playingVolume;
            }
        }

        /// <summary>
        /// After this, the next PlayBackground call starts a fresh instance; the track index fields
        /// keep their values.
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
        /// While voiceCountdown is positive, ordinary parts are blocked, and the TRIAL, OVERGOOD
        /// and OVERBAD parts are blocked until suddenVoiceCountdown also runs out.
        /// </summary>
        float voiceCountdown;
        float suddenVoiceCountdown;
        public void ClearVoiceTimers()
        {
            voiceCountdown = 0;
            suddenVoiceCountdown = 0;
        }
        /// <summary>
        /// Caps both cooldowns at 6 seconds without lengthening shorter ones.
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
            CheckBackgroundFade(gameTime);

            float deltaT = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Both count down only while voiceCountdown is positive; once it expires no gate
            // applies, so suddenVoiceCountdown does not need to keep counting.
            if (voiceCountdown > 0)
            {
                voiceCountdown -= deltaT;
                suddenVoiceCountdown -= deltaT;
            }
        }

        public void PlayVoice(int part)
        {
            if (MooGame.COMENTRY_OFF)
            {
                return;
            }
            if (voiceCountdown > 0)
            {
                // By operator precedence this reads: sudden countdown still running, or the part
                // is none of the three special parts.
                if (suddenVoiceCountdown > 0 || part != PART_OVERBAD && part != PART_OVERGOOD && part!=PART_TRIAL )
                {
                    return;
                }
            }
            float vol = 1f;

            // Picks one of the part's clips at random, so the part must have been loaded by
            // LoadContent.
            int idx = MooGame.GeneralRandom.Next(numVoices[part]);
            SoundEffect theSound = voiceParts[part][idx];
            theSound.Play(vol, 0, 0);

            // The cooldown depends on the part. The first welcome blocks ordinary lines for 7
            // seconds and special parts for 4. A special part blocks everything for 60 seconds
            // unless ReduceVoiceTimers or ClearVoiceTimers shortens it. Any other part blocks
            // ordinary lines for 6 up to 16 seconds (for example 9 seconds when the random draw is
            // 0.3) and special parts for 4.
            if (part == PART_WELCOME1)
            {
                voiceCountdown = 7f;
                suddenVoiceCountdown = 4f;
            }
            else if (part == PART_OVERBAD || part == PART_OVERGOOD || part == PART_TRIAL)
            {
                voiceCountdown = 60;
                suddenVoiceCountdown = 60;
            }
            else
            {
                voiceCountdown = 6f + 10*(float)MooGame.GeneralRandom.NextDouble();
                suddenVoiceCountdown = 4;
            }

        }

    }
}
