#!/usr/bin/env python3
"""Writes the game's placeholder content (blank art in its plainest loadable form) into a folder.

Usage: make_content.py <src folder> <output Content folder>
The art, fonts, shaders and models of the game are not in the repository: this makes blank
stand-ins in the formats the code reads (XNB for MonoGame's ContentManager, the custom binary
formats of Profiles/files.xnb.cs), and copies the data files shipped in src/Content.
"""
import ctypes, ctypes.util, os, re, shutil, struct, sys

SRC, OUT = sys.argv[1], sys.argv[2]
XNA = ", Microsoft.Xna.Framework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553"
XNAG = ", Microsoft.Xna.Framework.Graphics, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553"
listed = []


def write(path, data):
    full = os.path.join(OUT, path)
    os.makedirs(os.path.dirname(full), exist_ok=True)
    with open(full, "wb") as f:
        f.write(data)
    listed.append(path)


def s7(n):
    out = b""
    while n >= 0x80:
        out += bytes([n & 0x7F | 0x80])
        n >>= 7
    return out + bytes([n])


def string(text):
    data = text.encode("utf-8")
    return s7(len(data)) + data


def xnb(readers, body):
    """An uncompressed XNB file: the type readers, no shared resources, one object (type id 1)."""
    head = s7(len(readers)) + b"".join(string(r) + struct.pack("<i", 0) for r in readers) + s7(0)
    payload = head + s7(1) + body
    return b"XNBw" + bytes([5, 0]) + struct.pack("<I", 10 + len(payload)) + payload


def texture_body(width, height, rgba=(0, 0, 0, 0)):
    pixels = bytes(rgba) * (width * height)
    return struct.pack("<iIII", 0, width, height, 1) + struct.pack("<I", len(pixels)) + pixels


def texture(width=4, height=4, rgba=(0, 0, 0, 0)):
    return xnb(["Microsoft.Xna.Framework.Content.Texture2DReader" + XNAG], texture_body(width, height, rgba))


class FtBitmap(ctypes.Structure):
    _fields_ = [("rows", ctypes.c_uint), ("width", ctypes.c_uint), ("pitch", ctypes.c_int), ("buffer", ctypes.POINTER(ctypes.c_ubyte)),
                ("num_grays", ctypes.c_ushort), ("pixel_mode", ctypes.c_ubyte), ("palette_mode", ctypes.c_ubyte), ("palette", ctypes.c_void_p)]


class FtGlyphSlot(ctypes.Structure):
    _fields_ = [("library", ctypes.c_void_p), ("face", ctypes.c_void_p), ("next", ctypes.c_void_p), ("glyph_index", ctypes.c_uint),
                ("generic", ctypes.c_void_p * 2), ("metrics", ctypes.c_long * 8), ("linear_advance", ctypes.c_long * 2),
                ("advance", ctypes.c_long * 2), ("format", ctypes.c_uint), ("bitmap", FtBitmap), ("bitmap_left", ctypes.c_int), ("bitmap_top", ctypes.c_int)]


class FtSize(ctypes.Structure):
    _fields_ = [("face", ctypes.c_void_p), ("generic", ctypes.c_void_p * 2), ("x_ppem", ctypes.c_ushort), ("y_ppem", ctypes.c_ushort),
                ("x_scale", ctypes.c_long), ("y_scale", ctypes.c_long), ("ascender", ctypes.c_long), ("descender", ctypes.c_long), ("height", ctypes.c_long)]


class FtFace(ctypes.Structure):
    _fields_ = [("longs", ctypes.c_long * 5), ("names", ctypes.c_char_p * 2), ("num_fixed_sizes", ctypes.c_int), ("available_sizes", ctypes.c_void_p),
                ("num_charmaps", ctypes.c_int), ("charmaps", ctypes.c_void_p), ("generic", ctypes.c_void_p * 2), ("bbox", ctypes.c_long * 4),
                ("units_per_em", ctypes.c_ushort), ("shorts", ctypes.c_short * 7), ("glyph", ctypes.POINTER(FtGlyphSlot)), ("size", ctypes.POINTER(FtSize))]


def sprite_font(size, ttf="/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf"):
    """A SpriteFont for ASCII, Latin-1 and the inline icons U+E000..U+E004 (blank), rasterised by FreeType at size pixels."""
    chars = [chr(c) for c in range(32, 127)] + [chr(c) for c in range(160, 256)] + [chr(c) for c in range(0xE000, 0xE005)]
    ft = ctypes.CDLL(ctypes.util.find_library("freetype") or "libfreetype.so.6")
    library, face = ctypes.c_void_p(), ctypes.POINTER(FtFace)()
    assert ft.FT_Init_FreeType(ctypes.byref(library)) == 0 and ft.FT_New_Face(library, ttf.encode(), 0, ctypes.byref(face)) == 0
    ft.FT_Set_Pixel_Sizes(face, 0, size)
    metrics = face.contents.size.contents
    ascender, line = (metrics.ascender + 63) >> 6, (metrics.height + 63) >> 6
    # Glyphs in rows on a 2048 pixel wide page, 8 pixels apart (the mip levels stay apart too);
    # an icon or a missing glyph is blank, a square wide.
    glyphs, x, y, row = [], 8, 8, 0
    for c in chars:
        if ft.FT_Get_Char_Index(face, ctypes.c_ulong(ord(c))) == 0:
            glyphs.append((b"", 0, 0, 0, 0, 0, 0, size))
            continue
        assert ft.FT_Load_Char(face, ctypes.c_ulong(ord(c)), 4) == 0  # FT_LOAD_RENDER: an 8-bit grey bitmap
        slot = face.contents.glyph.contents
        w, h, pitch = slot.bitmap.width, slot.bitmap.rows, slot.bitmap.pitch
        grey = b"".join(ctypes.string_at(ctypes.addressof(slot.bitmap.buffer.contents) + i * pitch, w) for i in range(h)) if w else b""
        if x + w + 8 > 2048:
            x, y, row = 8, y + row + 8, 0
        glyphs.append((grey, x, y, w, h, slot.bitmap_left if w else 0, ascender - slot.bitmap_top, (slot.advance[0] + 32) >> 6))
        x, row = x + w + 8, max(row, h)
    ft.FT_Done_Face(face)
    ft.FT_Done_FreeType(library)
    width, height = 2048, y + row + 8
    plane = bytearray(width * height)
    rect = lambda x, y, w, h: struct.pack("<iiii", x, y, w, h)
    bounds, cropping, kerning = b"", b"", b""
    for grey, gx, gy, w, h, left, top, advance in glyphs:
        for i in range(h):
            plane[(gy + i) * width + gx:(gy + i) * width + gx + w] = grey[i * w:(i + 1) * w]
        bounds += rect(gx, gy, w, h)
        cropping += rect(0, top, advance, line)
        # Kerning: left bearing, width, right bearing (the rest of the advance).
        kerning += struct.pack("<fff", left, w, advance - left - w)
    # Colour pixels, premultiplied white (every channel the coverage), with every mip level down
    # to 1x1 (2x2 averages): the code draws text several times smaller than the font.
    head, levels = struct.pack("<iII", 0, width, height), []
    while True:
        pixels = bytearray(len(plane) * 4)
        for channel in range(4):
            pixels[channel::4] = plane
        levels.append(struct.pack("<I", len(pixels)) + pixels)
        if width == height == 1:
            break
        rows = [plane[i * width:(i + 1) * width] for i in range(height)]
        half_w, half_h = max(width // 2, 1), max(height // 2, 1)
        pick = lambda r, k: r[k:2 * half_w:2] if width > 1 else r  # the even or odd pixels of a row
        pairs = ((rows[2 * i], rows[min(2 * i + 1, height - 1)]) for i in range(half_h))
        plane = b"".join(bytes((a + b + c + d + 2) // 4 for a, b, c, d in zip(pick(top, 0), pick(top, 1), pick(low, 0), pick(low, 1)))
                         for top, low in pairs)
        width, height = half_w, half_h
    readers = ["Microsoft.Xna.Framework.Content.SpriteFontReader" + XNAG,
               "Microsoft.Xna.Framework.Content.Texture2DReader" + XNAG,
               "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Rectangle" + XNA + "]]",
               "Microsoft.Xna.Framework.Content.RectangleReader",
               "Microsoft.Xna.Framework.Content.ListReader`1[[System.Char, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]",
               "Microsoft.Xna.Framework.Content.CharReader",
               "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Vector3" + XNA + "]]",
               "Microsoft.Xna.Framework.Content.Vector3Reader"]
    n = len(chars)
    body = s7(2) + head + struct.pack("<I", len(levels)) + b"".join(levels)
    body += s7(3) + struct.pack("<i", n) + bounds
    body += s7(3) + struct.pack("<i", n) + cropping
    body += s7(5) + struct.pack("<i", n) + "".join(chars).encode("utf-8")
    body += struct.pack("<if", line, 0.0)
    body += s7(7) + struct.pack("<i", n) + kerning
    body += b"\x01" + b"?"
    return xnb(readers, body)


# --- Effects: a placeholder MGFX (MonoGame's OpenGL effect format) -------------------------------
# The scene's vertex shaders put each vertex at xWorldViewProjection (vs_uniforms_vec4[0..3], the
# matrix's columns) and hand on its colour; MonoGame's fix-ups follow (posFixup flips y in a render
# target, and clip z goes from Direct3D's 0..w to OpenGL's -w..w).
VS_HEAD = """#ifdef GL_ES
precision highp float;
#endif
uniform vec4 vs_uniforms_vec4[5];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
varying vec4 vFrontColor;
"""
VS_CLIP = """	gl_Position = vec4(dot(pos, vs_uniforms_vec4[0]), dot(pos, vs_uniforms_vec4[1]), dot(pos, vs_uniforms_vec4[2]), dot(pos, vs_uniforms_vec4[3]));
"""
VS_FIXUP = """	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
"""
SCENE_VS = VS_HEAD + "void main()\n{\n\tvec4 pos = vs_v0;\n" + VS_CLIP + "\tvFrontColor = vs_v1 * vs_uniforms_vec4[4];\n" + VS_FIXUP
# Instanced: the instance's world rows (BlendWeight 0-3) move the vertex before the view-projection,
# its tint (Color 1) and alpha (Color 2) colour it (Contracts/InstancedVertex.cs).
INSTANCED_VS = VS_HEAD + """attribute vec4 vs_v2;
attribute vec4 vs_v3;
attribute vec4 vs_v4;
attribute vec4 vs_v5;
attribute vec4 vs_v6;
attribute vec4 vs_v7;
void main()
{
	vec4 pos = vs_v0.x * vs_v2 + vs_v0.y * vs_v3 + vs_v0.z * vs_v4 + vs_v0.w * vs_v5;
""" + VS_CLIP + "\tvFrontColor = vs_v1 * vec4(vs_v6.xyz, vs_v7.x);\n" + VS_FIXUP
# Textured: the meshes have no texture coordinates; the texture spans the model box's x and y
# (-0.4..0.4, the top of the texture at +y).
TEXTURED_VS = VS_HEAD + """varying vec2 vTexCoord;
void main()
{
	vec4 pos = vs_v0;
	vTexCoord = vec2(vs_v0.x / 0.8 + 0.5, 0.5 - vs_v0.y / 0.8);
""" + VS_CLIP + "\tvFrontColor = vs_v1 * vs_uniforms_vec4[4];\n" + VS_FIXUP
# The screen quad (the renderer's X -50..59, Y -80..80) covers the window at any camera and depth,
# and each pixel shows the scene target at its own place on the screen.
SCREEN_VS = VS_HEAD + """varying vec4 vScreen;
void main()
{
	gl_Position = vec4(sign(vs_v0.xy), 0.0, 1.0);
	vScreen = gl_Position;
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
}
"""
PS_HEAD = """#ifdef GL_ES
precision mediump float;
#endif
"""
COLOR_PS = PS_HEAD + """varying vec4 vFrontColor;
void main()
{
	gl_FragColor = vFrontColor;
}
"""
TEXTURE_PS = PS_HEAD + """uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec2 vTexCoord;
void main()
{
	gl_FragColor = texture2D(ps_s0, vTexCoord) * vFrontColor;
}
"""
SCREEN_PS = PS_HEAD + """uniform sampler2D ps_s0;
varying vec4 vScreen;
void main()
{
	gl_FragColor = vec4(texture2D(ps_s0, vScreen.xy / vScreen.w * vec2(0.5, -0.5) + 0.5).rgb, 1.0);
}
"""
# name, class (0 scalar, 1 vector, 2 matrix, 3 object), type (1 bool, 3 single, 7 texture2D), rows, columns, elements
PARAMETERS = [
    ("xWorldViewProjection", 2, 3, 4, 4, 0), ("xColor", 1, 3, 1, 4, 0), ("xScreenTexelSize", 1, 3, 1, 2, 0),
    ("xLightsWorldViewProjection", 2, 3, 4, 4, 0), ("xWorld", 2, 3, 4, 4, 0), ("xLightPos", 1, 3, 1, 3, 0),
    ("xLightDir", 1, 3, 1, 3, 0), ("xLightColor", 1, 3, 1, 3, 0), ("xCameraPosition", 1, 3, 1, 3, 0),
    ("xMapCenter", 1, 3, 1, 3, 0), ("xLightPower", 0, 3, 1, 1, 0), ("xAmbient", 0, 3, 1, 1, 0),
    ("xBoilerHeight", 0, 3, 1, 1, 0), ("xTexelSize", 1, 3, 1, 2, 0), ("xFogAmount", 0, 3, 1, 1, 0),
    ("xDistortionUniform", 0, 3, 1, 1, 0), ("xDistortionScale", 0, 3, 1, 1, 0), ("xBlurScale", 0, 3, 1, 1, 0),
    ("xBlurStart", 0, 3, 1, 1, 0), ("xBlurEnd", 0, 3, 1, 1, 0), ("xHeatPosition", 1, 3, 1, 3, 0),
    ("xTime", 0, 3, 1, 1, 0), ("xBlueprintOrigin", 1, 3, 1, 2, 0), ("xBlueprintScale", 1, 3, 1, 2, 0),
    ("xBlueprintCenter", 1, 3, 1, 3, 0), ("xBlueprintRadius", 0, 3, 1, 1, 0), ("xShowOnBlueprint", 0, 1, 1, 1, 0),
    ("xShowOnNonBlueprint", 0, 1, 1, 1, 0), ("xEnableSSAO", 0, 1, 1, 1, 0), ("xRatio", 0, 3, 1, 1, 0),
    ("xBlueprintTextureOffset", 1, 3, 1, 2, 0), ("xBlueprintTextureSize", 1, 3, 1, 2, 0),
    ("xBlueprintTextureMax", 1, 3, 1, 2, 0), ("xPostProcessColor", 1, 3, 1, 3, 0),
    ("xPostProcessColorUniform", 0, 3, 1, 1, 0), ("xDepthOffset", 1, 3, 1, 3, 0),
    ("SampleWeights", 0, 3, 1, 1, 13), ("SampleOffsets", 1, 3, 1, 2, 13),
    ("xShadowMap", 3, 7, 0, 0, 0), ("xScreenTexture", 3, 7, 0, 0, 0), ("xBlueprintTexture", 3, 7, 0, 0, 0),
]
SCREEN_TECHNIQUES = ["Distort", "LampsInstanced", "PostProcessWithLampsInstanced", "BlackAndWhite"]
SCENE_TECHNIQUES = ["Simplest", "ShadowMapInstancedComposite", "ShadowMap", "ShadowMapTextured", "ShadowedSceneVertexColor",
                    "ShadowedSceneVertexColorBlueprintRadius", "ShadowedSceneVertexColorWater", "ShadowedSceneVertexColorLava",
                    "ShadowedSceneBlueprint", "ShadowedSceneTextured", "ShadowedScene", "ShadowedSceneBlueprintRadius",
                    "ShadowedSceneInstancedComposite", "ShadowedSceneInstancedCompositeEnergyShield"]


def parameter(name, cls, typ, rows, cols, elements):
    one = lambda n: bytes([cls, typ]) + string(n) + string("") + struct.pack("<i", 0) + bytes([rows, cols])
    if elements:
        element = one("") + struct.pack("<ii", 0, 0) + (struct.pack("<f", 0.0) * (rows * cols) if typ in (1, 2, 3) else b"")
        return one(name) + struct.pack("<i", elements) + element * elements + struct.pack("<i", 0)
    data = struct.pack("<f", 1.0 if name == "xColor" else 0.0) * (rows * cols) if typ in (1, 2, 3) else b""
    return one(name) + struct.pack("<ii", 0, 0) + data


def shader(vertex, code, samplers, cbuffers, attributes):
    out = bytes([1 if vertex else 0]) + struct.pack("<i", len(code)) + code.encode("ascii")
    out += bytes([len(samplers)]) + b"".join(bytes([0, 0, 0, 0]) + string(n) + bytes([p]) for n, p in samplers)
    out += bytes([len(cbuffers)]) + bytes(cbuffers)
    out += bytes([len(attributes)]) + b"".join(string(n) + bytes([u, i]) + struct.pack("<h", 0) for n, u, i in attributes)
    return out


def effect():
    index = {p[0]: i for i, p in enumerate(PARAMETERS)}
    body = struct.pack("<i", 1)
    body += string("vs_uniforms_vec4") + struct.pack("<hi", 80, 2) + struct.pack("<iH", index["xWorldViewProjection"], 0) + struct.pack("<iH", index["xColor"], 64)
    # Attributes by vertex element usage (0 Position, 1 Color, 7 BlendWeight) and usage index.
    mesh = [("vs_v0", 0, 0), ("vs_v1", 1, 0)]
    instance = [("vs_v2", 7, 0), ("vs_v3", 7, 1), ("vs_v4", 7, 2), ("vs_v5", 7, 3), ("vs_v6", 1, 1), ("vs_v7", 1, 2)]
    body += struct.pack("<i", 7)
    body += shader(True, SCENE_VS, [], [0], mesh)
    body += shader(True, INSTANCED_VS, [], [0], mesh + instance)
    body += shader(True, TEXTURED_VS, [], [0], mesh)
    body += shader(True, SCREEN_VS, [], [0], mesh)
    body += shader(False, COLOR_PS, [], [], [])
    body += shader(False, TEXTURE_PS, [("ps_s0", index["xBlueprintTexture"])], [], [])
    body += shader(False, SCREEN_PS, [("ps_s0", index["xScreenTexture"])], [], [])
    body += struct.pack("<i", len(PARAMETERS)) + b"".join(parameter(*p) for p in PARAMETERS)
    # Each technique's vertex and pixel shader: the screen ones, the instanced, the textured (the
    # blueprint overlay samples xBlueprintTexture too), the rest in their vertex colours.
    scene = lambda t: (1, 4) if "Instanced" in t else (2, 5) if "Textured" in t or t == "ShadowedSceneBlueprint" else (0, 4)
    techniques = [(t, (3, 6)) for t in SCREEN_TECHNIQUES] + [(t, scene(t)) for t in SCENE_TECHNIQUES]
    body += struct.pack("<i", len(techniques))
    for name, (vertex, pixel) in techniques:
        body += string(name) + struct.pack("<ii", 0, 1) + string("") + struct.pack("<iii", 0, vertex, pixel) + b"\x00\x00\x00"
    mgfx = b"MGFX" + bytes([10, 0]) + struct.pack("<i", 0x52414C31) + body + b"MGFX"
    return xnb(["Microsoft.Xna.Framework.Content.EffectReader" + XNAG], struct.pack("<i", len(mgfx)) + mgfx)


# --- Models: meshes/models.xnb in AssetLibrary.LoadModelGroups' format, one box per name ---------
def box_mesh(colour=0xFFB0B0B0):
    corners = [(x, y, z) for x in (-0.4, 0.4) for y in (-0.4, 0.4) for z in (0.0, 0.8)]
    faces = [(0, 1, 3, 2), (4, 6, 7, 5), (0, 4, 5, 1), (2, 3, 7, 6), (0, 2, 6, 4), (1, 5, 7, 3)]
    verts, tris = b"", b""
    for f, face in enumerate(faces):
        for c in face:
            verts += struct.pack("<ffffffI", *corners[c], 0.0, 0.0, 1.0, colour)
        b = f * 4
        tris += struct.pack("<iiiiii", b, b + 1, b + 2, b, b + 2, b + 3)
    return struct.pack("<i", 24) + verts + struct.pack("<i", 12) + tris


def models(names):
    out = struct.pack("<i", len(names))
    for name in names:
        # Palette colour 1: trees and rocks take their tint from their model's colour.
        out += struct.pack("<q", 0) + string(name) + string("") + b"\x01" + struct.pack("<i", 1)
        out += struct.pack("<i", 1) + string("Idle") + struct.pack("<i", 1) + box_mesh()
    return out


def sources():
    """The text of every C# file in src/."""
    for folder, _, files in os.walk(SRC):
        for file in files:
            if file.endswith(".cs"):
                yield open(os.path.join(folder, file), encoding="utf-8", errors="replace").read()


def model_names():
    """Every string literal in src/ that names a model: a capitalised word, with _N suffixes."""
    names = set()
    for text in sources():
        names.update(re.findall(r'"([A-Z][A-Za-z0-9]*(?:_[A-Za-z0-9]+)*)"', text))
        # A title in a folder ("MenuTitles_1/Lobby") is looked up by its English name.
        names.update(name + "_en" for name in re.findall(r'"([A-Z][A-Za-z0-9]*_[0-9]+/[A-Z][A-Za-z0-9]*)"', text))
        # A prefix joined to a number, a shape and a biome suffix ("Track_" + 1 + "_curve" + "_space"):
        # the shape is a literal "_word" of the same file, the suffixes are GetSuffix's.
        for prefix in re.findall(r'"([A-Z][A-Za-z0-9]*_)"\s*;', text):
            for shape in re.findall(r'"(_[a-z]+)"', text):
                names.update(prefix + str(i) + shape + biome for i in range(16) for biome in ("", "_space", "_mars"))
        # A prefix the code joins a number to ("Tree_" + 1): its numbered names.
        # Or a member of an enum of its file ("Wood_" + woodType.ToString()).
        members = re.findall(r'\b([A-Z][A-Za-z0-9]*)\s*(?:=[^,}]*)?[,}]', " ".join(re.findall(r'\benum\s+\w+\s*\{[^}]*\}', text)))
        for prefix in re.findall(r'"([A-Z][A-Za-z0-9_]*_)"', text):
            names.update(prefix + member for member in members)
            # Up to 32: the characters' numbers ("Worker_" + id, the bots' AssetLibrary.LevelCount 29).
            for i in range(32):
                # Titles look up their English and underwater variants too.
                names.update(prefix + str(i) + variant for variant in ("", "_en", "_Underwater", "_Underwater_en"))
                # Or a number, a part of its file and a biome's suffix ("Track_" + 2 + "_straight" + "_mars").
                names.update(prefix + str(i) + tail + biome for tail in re.findall(r'"(_[a-z][A-Za-z0-9]*)"', text) for biome in ("", "_space", "_mars"))
    # The characters' models: "Worker_" + id for every id of AssetLibrary.characterInfos (1 to 44).
    names.update("Worker_%d" % i for i in range(45))
    return sorted(names)


def sprite_names():
    """Every string literal in src/ that could be a sprite path, the empty one included."""
    names = set()
    for text in sources():
        names.update(re.findall(r'"([A-Za-z0-9_/ .\-]{0,64})"', text))
    return sorted(names)


def main():
    shutil.rmtree(OUT, ignore_errors=True)
    data = os.path.join(SRC, "Content")
    for folder, _, files in os.walk(data):
        for file in files:
            rel = os.path.relpath(os.path.join(folder, file), data)
            write(rel, open(os.path.join(folder, file), "rb").read())
    # Sizes in pixels: the code scales text down from the font's own size (labels by 0.288 at 45
    # pixels a world unit, keycaps by 0.35 in a 72 pixel box, the overlay by 0.00025 of its height).
    for name, size in (("font", 80), ("fontUnicode", 80), ("polyrail", 128), ("monorail", 48)):
        write("fonts/%s.xnb" % name, sprite_font(size))
    for ttf, source in (("NotoSansCJKjp-Bold.otf", "/usr/share/fonts/truetype/droid/DroidSansFallbackFull.ttf"),
                        ("m6x11ed.ttf", "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf")):
        write("fonts/" + ttf, open(source, "rb").read())
    for sprite in ("Splashscreen/Splashscreen_1080p", "Splashscreen/Splashscreen_4K", "Update/Underwater",
                   "Booth/BoothBannerReplay", "Booth/BoothBannerInGame", "Update/DemoBanner720h", "Update/DemoBanner1080h",
                   "Update/DemoBanner2160h", "Textures/Grid_1", "Textures/CircleGrid_2", "Textures/CircleGrid_3",
                   "Textures/Blueprint_Skewed_1080p", "Textures/Blueprint_Skewed_4K") + tuple("Loading_Icon/Loading_Icon_%d" % i for i in range(8)) + ("",):
        write("sprites/%s.xnb" % sprite, texture())
    # The atlas index: one blank page, and a blank frame on it for every string literal in src/
    # that could name a sprite (the empty name included: the loading screen asks for it).
    write("sprites/tex_0.xnb", texture(64, 64))
    atlas = b""
    for name in sprite_names():
        path = ("\\" + name + ".png").encode("utf-8")
        atlas += struct.pack("<i", len(path)) + path + struct.pack("<i8if", 0, 0, 0, 4, 4, 0, 0, 4, 4, 1.0)
    write("sprites/info", atlas + b"\x00")
    for shader_name in ("shadowShader", "shadowShader.HQ"):
        write("shaders/%s.xnb" % shader_name, effect())
    names = model_names()
    write("meshes/models.xnb", models(names))
    files = sorted(listed)
    with open(os.path.join(OUT, "files.xnb"), "w") as f:
        f.write("\n".join(p.replace("/", "\\") for p in files) + "\n")


main()
