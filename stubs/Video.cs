// Stand-in for Microsoft.Xna.Framework.Media.Video and VideoPlayer, whose constructors throw
// NotImplementedException on MonoGame's DesktopGL. Compiled into Force, it takes their place there
// (warning CS0436). Nothing is decoded: playback runs on the clock for the video's Duration, and
// GetTexture gives a blank frame of the video's size. Its VideoReader reads a video XNB of the
// content pipeline into the stand-in Video; Force registers it for the XNB's reader name when it
// is loaded, in place of MonoGame's.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        public Video(GraphicsDevice graphicsDevice, TimeSpan duration, int width, int height)
        {
            GraphicsDevice = graphicsDevice;
            Duration = duration;
            Width = width;
            Height = height;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public TimeSpan Duration { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public sealed class VideoPlayer : IDisposable
    {
        Video video;
        Texture2D frame;
        Stopwatch clock = new Stopwatch();
        MediaState state = MediaState.Stopped;
        float volume = 1.0f;

        public bool IsLooped { get; set; }
        public bool IsMuted { get; set; }

        public float Volume
        {
            get { return volume; }
            set { volume = MathHelper.Clamp(value, 0.0f, 1.0f); }
        }

        /// <summary>
        /// A video that is not looped stops by itself once its Duration has played.
        /// </summary>
        public MediaState State
        {
            get
            {
                if (state == MediaState.Playing && !IsLooped && clock.Elapsed >= video.Duration)
                    Stop();
                return state;
            }
        }

        public void Play(Video video)
        {
            if (this.video != video && frame != null)
            {
                frame.Dispose();
                frame = null;
            }
            this.video = video;
            clock.Restart();
            state = MediaState.Playing;
        }

        public void Pause()
        {
            if (State == MediaState.Playing)
            {
                clock.Stop();
                state = MediaState.Paused;
            }
        }

        public void Resume()
        {
            if (state == MediaState.Paused)
            {
                clock.Start();
                state = MediaState.Playing;
            }
        }

        public void Stop()
        {
            clock.Reset();
            state = MediaState.Stopped;
        }

        public Texture2D GetTexture()
        {
            if (frame == null)
                frame = new Texture2D(video.GraphicsDevice, video.Width, video.Height);
            return frame;
        }

        public void Dispose()
        {
            if (frame != null)
                frame.Dispose();
        }
    }
}

namespace Microsoft.Xna.Framework.Content
{
    public sealed class VideoReader : ContentTypeReader<Video>
    {
        /// <summary>
        /// MonoGame registers its own VideoReader under the same name, and AddTypeCreator keeps an
        /// entry it already has: the creators are cleared first. MonoGame then finds its other
        /// readers by their type names.
        /// </summary>
        [ModuleInitializer]
        internal static void Register()
        {
            ContentTypeReaderManager.ClearTypeCreators();
            ContentTypeReaderManager.AddTypeCreator("Microsoft.Xna.Framework.Content.VideoReader", () => new VideoReader());
        }

        /// <summary>
        /// The pipeline writes the file name, the duration in milliseconds, the width, the height,
        /// the frames per second and the soundtrack type, each as an object of its own.
        /// </summary>
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            input.ReadObject<string>();
            TimeSpan duration = TimeSpan.FromMilliseconds(input.ReadObject<int>());
            int width = input.ReadObject<int>();
            int height = input.ReadObject<int>();
            input.ReadObject<float>();
            input.ReadObject<int>();
            IGraphicsDeviceService service = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            return new Video(service.GraphicsDevice, duration, width, height);
        }
    }
}
