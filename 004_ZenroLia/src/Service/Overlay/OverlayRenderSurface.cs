/*
 * Renders a WPF element into a CPU pixel buffer with RenderTargetBitmap, then copies that buffer
 * into a Direct3D 11 texture whose native pointer the overlay reads through TextureHandle.
 * Configure sets the size and allocates the buffer. Initialize creates the device, context and
 * texture, and Render returns false until it has run. The bitmap is made lazily on the first
 * Render and is dropped whenever the size changes. Dispose releases the texture, context and
 * device, and afterwards Render returns false again.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZenroLia.Framework;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace ZenroLia.Service.Overlay;

[ServiceRegister]
public sealed class OverlayRenderSurface : IDisposable
{
    private const int BytesPerPixel = 4;
    private const int DefaultWidth = 1280;
    private const int DefaultHeight = 720;

    private readonly ILogService _logService;
    private ID3D11Device? _device;
    private ID3D11DeviceContext? _context;
    private ID3D11Texture2D? _texture;
    private RenderTargetBitmap? _bitmap;
    private byte[] _pixels = Array.Empty<byte>();

    public int Width { get; private set; } = DefaultWidth;

    public int Height { get; private set; } = DefaultHeight;

    public string LastError { get; private set; } = string.Empty;

    public OverlayRenderSurface(ILogService logService)
    {
        _logService = logService;
        Configure(DefaultWidth, DefaultHeight);
    }

    public void Configure(int width, int height)
    {
        // A zero or negative size is ignored, so the previous size, buffer and texture stay as
        // they were.
        if (width <= 0 || height <= 0)
            return;

        Width = width;
        Height = height;
        // The buffer holds tightly packed 4-byte pixels; at the default 1280×720 that is 3,686,400
        // bytes.
        _pixels = new byte[width * height * BytesPerPixel];
        // Dropping the bitmap makes the next Render create one at the new size.
        _bitmap = null;
        // A texture made before is made again at the new size, so Render uploads as many bytes as
        // the buffer holds; the overlay reads TextureHandle each frame.
        if (_texture is not null)
        {
            _texture.Dispose();
            _texture = _device!.CreateTexture2D(Format.B8G8R8A8_UNorm, (uint)Width, (uint)Height, 1, 1, null, BindFlags.ShaderResource);
        }
    }

    /// <summary>
    /// Creates the device (BGRA support) and a B8G8R8A8 texture of the configured size, the layout
    /// of the Pbgra32 pixels Render uploads.
    /// </summary>
    public void Initialize()
    {
        // Only feature level 11_0 is requested, and CheckError turns a failed creation result into
        // an exception.
        D3D11.D3D11CreateDevice(IntPtr.Zero, DriverType.Hardware, DeviceCreationFlags.BgraSupport, new[] { FeatureLevel.Level_11_0 }, out _device, out _context).CheckError();
        _texture = _device!.CreateTexture2D(Format.B8G8R8A8_UNorm, (uint)Width, (uint)Height, 1, 1, null, BindFlags.ShaderResource);
    }

    /// <summary>
    /// Before Initialize or after Dispose this is zero, so the overlay gets no texture.
    /// </summary>
    public nint TextureHandle => _texture is null ? nint.Zero : _texture.NativePointer;

    public bool IsInitialized => _texture is not null;

    public unsafe bool Render(UIElement visual)
    {
        if (_texture is null || _context is null)
            return false;

        try
        {
            // Layout runs at the surface size so the element fills exactly the bitmap that
            // captures it.
            visual.Measure(new Size(Width, Height));
            visual.Arrange(new Rect(new Size(Width, Height)));
            visual.UpdateLayout();

            _bitmap ??= new RenderTargetBitmap(Width, Height, 96, 96, PixelFormats.Pbgra32);
            // The bitmap keeps its previous content, so it is cleared first; otherwise the last
            // frame would show through transparent areas.
            _bitmap.Clear();
            _bitmap.Render(visual);
            // The stride is Width × 4 bytes per row, for example 5120 at width 1280.
            _bitmap.CopyPixels(_pixels, Width * BytesPerPixel, 0);

            // The array is pinned so its address stays fixed while the texture is updated; the row
            // pitch matches the stride used by CopyPixels.
            fixed (byte* pixels = _pixels)
                _context.UpdateSubresource(_texture, 0, null, (nint)pixels, (uint)(Width * BytesPerPixel), 0);

            // Flush submits the queued update to the GPU now, so the overlay can read the new
            // frame.
            _context.Flush();
            return true;
        }
        catch (AccessViolationException)
        {
            // Access violations are passed on and are not logged as an ordinary failed frame.
            throw;
        }
        catch (Exception ex)
        {
            // Any other error is kept in LastError and logged, and the false result lets the
            // caller skip this frame.
            LastError = ex.Message;
            _logService.Warn("Overlay 帧渲染失败", ex);
            return false;
        }
    }

    public void Dispose()
    {
        DisposeResources();
        GC.SuppressFinalize(this);
    }

    private void DisposeResources()
    {
        _bitmap = null;
        _texture?.Dispose();
        _texture = null;
        _context?.Dispose();
        _context = null;
        _device?.Dispose();
        _device = null;
    }
}
