#!/usr/bin/env python3
"""Writes the placeholder content sources (src/) and Content.mgcb.

Every texture, sound, font, string table, level and raw file that the game loads is listed
here by the exact name that the code asks for (case matters on Linux). One source serves
many names through the mgcb `/build:source;name` and `/copy:source;name` forms.

Run from this folder:  python3 make_placeholders.py
Then build (x64):      dotnet tool restore
                       dotnet build ContentTypes -c Release -o ContentTypes/bin
                       DOTNET_ROLL_FORWARD=Major dotnet mgcb /@:Content.mgcb
The silent ADPCM music source src/music_silence.wav was made with
    sox -n -r 22050 -c 2 -e ms-adpcm src/music_silence.wav trim 0 1
and the silent PCM sound src/silence.wav with
    sox -n -r 22050 -c 1 -b 16 src/silence.wav trim 0 0.1
(this script makes both itself if sox is on the PATH and they are missing).
The font page src/fontpage.png holds the printable ASCII characters, white on transparent,
drawn from DejaVu Sans Mono with ImageMagick (Debian packages imagemagick and
fonts-dejavu-core); this script draws it if it is missing (delete it to draw it again).
"""
import colorsys
import hashlib
import os
import shutil
import struct
import subprocess
import zlib
from xml.sax.saxutils import escape

HERE = os.path.dirname(os.path.abspath(__file__))
SRC = os.path.join(HERE, "src")

# ---------------------------------------------------------------- textures
# CTexture strips the extension; '\\' and '/' both work (TitleContainer normalises them).
STYLES = ["spring", "summer", "autumn", "winter", "night"]  # CGameData.GetStyleName 0..4

ENTITY_TEXTURES = [  # CEntityManager.s_aEntityTextures
    "entities/mrsquirrel_spritesheet", "entities/mrsquirrel_accessories",
    "entities/mrsquirrel_exitmask", "entities/mrsSquirrel_spritesheet", "entities/pickups",
    "entities/glow", "entities/powerupglow", "entities/moving_platform", "entities/exit",
    "entities/exitswirl", "entities/grapplepoint", "entities/projectiles",
    "entities/seasonalparticles", "entities/entityparticles", "entities/water",
    "entities/signpostghost", "entities/ghostlyeffect", "entities/babysquirrel",
    "entities/icyoverlay", "entities/spring", "entities/pathgroove", "entities/fragments",
    "entities/fragments_brown", "entities/arrowsign", "entities/enemies/conker",
    "entities/cannon", "entities/portal", "entities/ropes/rope", "entities/ropes/rope_pink",
    "entities/ropes/rope_snake", "entities/ropes/rope_rainbow", "entities/ropes/rope_bling",
    "entities/ropes/rope_retro", "entities/ropes/rope_mech", "entities/ropes/rope_pirate",
    "entities/enemies/spider", "entities/enemies/bee", "entities/enemies/bird",
    "entities/enemies/bat", "entities/enemies/raccoon", "entities/enemies/hedgehog",
    "entities/enemies/caterpillar", "entities/enemies/fishy", "entities/enemies/gator",
    "entities/enemies/wrecking_ball", "entities/enemies/mole", "entities/enemies/bosses/bee",
    "entities/enemies/bosses/bat", "entities/enemies/bosses/spider",
]

UI_TEXTURES = [  # CUI.SetupStaticData s_aTextures
    "ui/buttonrect", "ui/buttonrect_lit", "ui/levelselectbuttons", "ui/logo", "ui/uistars",
    "ui/progresstree", "ui/acornfill", "ui/sadfamily", "ui/achievementpopup", "ui/ray",
    "ui/sparkle", "ui/minirays", "ui/iapswirl", "ui/skipvid", "ui/help", "ui/shop",
    "ui/tap_me", "entities/signpostghost", "entities/babysquirrel", "ui/achievements",
    "ui/xbltitlebar", "ui/upgradeNowWP7", "ui/leaderboardWorld", "ui/leaderboardSolo",
    "ui/leaderboardFriends", "ui/ChestyMorgan", "ui/XboxButtons",
    "ui/chooser_background_lozenge", "ui/happyCoupleSprites", "ui/rayburstx", "ui/rayburst256",
    "ui/rayburstdiamond", "ui/lavaburst",
]

OTHER_TEXTURES = [
    # CGame loading / publisher / controls screens
    "ui/zalrizo", "ui/loading", "ui/loadingbg", "ui/ralnoria",
    "ui/controlstutorial_lo", "ui/controlstutorial",
    # CHUD
    "textures/hudbuttons", "textures/hudpanels",
    # CShopScreen.s_aszPurchaseBanners
    "ui/purchases/bigfatcheat", "ui/purchases/costumes",
]
# CSignpostScreen: "ui\\tutorials\\" + the signpost's ExtraData; these are the pictures that
# its s_aLocStrings table knows (the ".png" is stripped by CTexture).
TUTORIALS = ["acorns", "fruit", "enemies", "powerups", "babies", "grappling", "bossrace",
             "breakable", "toggle"]
OTHER_TEXTURES += ["ui/tutorials/" + t for t in TUTORIALS]
for s in STYLES:
    OTHER_TEXTURES += ["levels/%s/bgpattern" % s,   # CTileMap
                       "levels/%s/tileset" % s,     # CTileMap
                       "levels/%s/background" % s]  # CUI backdrop

# ---------------------------------------------------------------- fonts
# CGame loads these; CFont loads each page as <font folder>\<page name less ".png">.
FONTS = ["base/mainfont", "fonts/mailraystuff88RU", "fonts/Foo68RU", "fonts/mailraystuff88",
         "fonts/screengem68"]
FONT_PAGE = "fontpage_0.png"
FONT_PAGE_TEXTURES = sorted({f.rsplit("/", 1)[0] + "/" + FONT_PAGE[:-4] for f in FONTS})

TEXTURES = []
for n in ENTITY_TEXTURES + UI_TEXTURES + OTHER_TEXTURES:
    if n not in TEXTURES:
        TEXTURES.append(n)

# Each texture is one flat colour of its own, from a hash of its name; the full-screen
# backdrops are dark so that what is drawn over them shows, and the plain and lit (selected)
# button are set apart by hand.
BACKDROPS = ["ui/loadingbg"] + ["levels/%s/%s" % (s, n) for s in STYLES
                                for n in ("background", "bgpattern")]
COLOURS = {"ui/buttonrect": (60, 70, 110), "ui/buttonrect_lit": (180, 50, 30)}


def texture_colour(name):
    if name in COLOURS:
        return COLOURS[name]
    h = hashlib.md5(name.encode()).digest()
    rgb = colorsys.hsv_to_rgb(h[0] / 256.0, 0.4 + h[1] / 640.0,
                              0.25 if name in BACKDROPS else 0.45 + h[2] / 1280.0)
    return tuple(int(c * 255) for c in rgb)


def texture_src(name):
    return "src/tex/%s.png" % name

# ---------------------------------------------------------------- sounds
SOUNDS = [  # GameSounds.cs g_aGameSoundDefs, in table order
    "acorn", "fruit", "jump", "grapple", "land", "select", "blip", "ouch", "wobble",
    "enemypop", "exitopen", "exitshut", "levelcompleted", "kerching", "tick", "tock",
    "timewarning", "alarm", "addtime", "powerup", "powerdown", "congratsacorns",
    "congratsfruit", "congratstime", "failurescreen", "splash", "smallsplash", "peashooter",
    "bee", "babyget", "achievement", "eggthrow", "projectilesplat", "destructableblock",
    "toggleblock", "progtreescoreinc", "batflap", "bird", "spiderdrop", "spiderbounce",
]
SOUNDS = ["audio/" + s for s in SOUNDS]

# ---------------------------------------------------------------- music (raw ADPCM .wav)
# Names given to CGameSounds.PlayMusic (CGame.cs); copied raw under Content/.
MUSIC = ["audio/music/title.wav", "audio/music/night.wav", "audio/music/spring.wav",
         "audio/music/summer.wav", "audio/music/autumn.wav", "audio/music/winter.wav",
         "audio/music/Year4track1.wav", "audio/music/Year4track2.wav",
         "audio/music/Year4track3.wav", "audio/music/Year4track4.wav"]

# ---------------------------------------------------------------- levels
# CLevel loads CGameData.GetCurrentLevelFileName(): levels/0C-0S-0T.
LEVELS = ["levels/%02d-%02d-%02d" % (c, s, t)
          for c in range(1, 5) for s in range(1, 5) for t in range(1, 6)]

# ---------------------------------------------------------------- strings
STRINGS = {
    "BUTTON_NO": "No", "BUTTON_YES": "Yes", "LOG_OUT": "Log out",
    "GAME_LEVELINFO_BOSSSTAGE": "Year {0} Boss",
    "GAME_LEVELINFO_NORMALSTAGE": "Year {0}, {1}, Stage {2}",
    "GAME_LEVELTIME_BEST": "Best: {0}", "GAME_LEVELTIME_NOTCLEARED": "Not cleared",
    "GAME_LEVELTIME_SPEEDRUN": "Speed run: {0}", "GAME_LEVELTIME_TITLE": "Level time",
    "HUD_POPUP_ACORNSCLEARED": "All acorns!", "HUD_POPUP_BABIESCLEARED": "All babies!",
    "HUD_POPUP_FRUITCLEARED": "All fruit!", "HUD_POPUP_HURRYUP": "Hurry up!",
    "HUD_POPUP_SUPERSPEED": "Super speed!", "HUD_POPUP_SUPERJUMP": "Super jump!",
    "HUD_POPUP_TOUGHNUT": "Tough nut!", "HUD_POPUP_EXTRATIME": "Extra time!",
    "HUD_POPUP_TIMEWARNING": "{0} seconds left!", "HUD_POPUP_MOREACORNS": "{0} more acorns",
    "HUD_POPUP_MOREBABIES": "{0} more babies", "HUD_POPUP_ONEMOREACORN": "1 more acorn",
    "HUD_POPUP_ONEMOREBABY": "1 more baby",
    "IAP_CHEAT_DESC": "Unlock every level.", "IAP_CHEAT_NAME": "Unlock all",
    "IAP_COSTUMES_DESC": "Unlock every costume.", "IAP_COSTUMES_NAME": "Costumes",
    "LEADERBOARD_TOTALACORNS": "Total acorns", "LEADERBOARD_Y1CLEARTIME": "Year 1 time",
    "LEADERBOARD_Y2CLEARTIME": "Year 2 time", "LEADERBOARD_Y3CLEARTIME": "Year 3 time",
    "LEADERBOARD_Y4CLEARTIME": "Year 4 time",
    "SEASON_0": "Spring", "SEASON_1": "Summer", "SEASON_2": "Autumn", "SEASON_3": "Winter",
    "TEXT_REQUIREDTITLEUPDATE": "An update is required.",
    "UI_WP7_REQUIREDTITLEUPDATE": "An update is required.",
    "UI_ABOUT_TITLE": "About", "UI_ABOUT_EULA": "Licence", "UI_ABOUT_PP": "Privacy",
    "UI_ABOUT_TOS": "Terms", "UI_ABOUT_LEGAL1": "Placeholder text.",
    "UI_ABOUT_LEGAL2": "Placeholder text.", "UI_ABOUT_LEGAL3": "Placeholder text.",
    "UI_ABOUT_LEGAL4": "Placeholder text.", "UI_ABOUT_LEGAL5": "Placeholder text.",
    "UI_ACHIEVEMENTS_TITLE": "Achievements",
    "UI_BUY_TITLE": "Buy", "UI_BUY_BUTTON_OK": "Buy", "UI_BUY_BUTTON_CANCEL1": "Not now",
    "UI_BUY_HOOK1A": "Get the full game.", "UI_BUY_HOOK1B": "More levels.",
    "UI_BUY_HOOK1C": "More costumes.", "UI_BUY_HOOK1D": "Leaderboards.",
    "UI_CUSTOM_TITLE": "Customise", "UI_CUSTOM_DEFAULT": "Default", "UI_CUSTOM_NONE": "None",
    "UI_CUSTOM_LOCKED": "Locked {0}", "UI_CUSTOM_PART1": "Head", "UI_CUSTOM_PART2": "Face",
    "UI_CUSTOM_PART3": "Body", "UI_CUSTOM_PART4": "Rope",
    "UI_FAILED_BOSSWON": "The boss won!", "UI_FAILED_DROWNED": "Drowned!",
    "UI_FAILED_POISON": "Poisoned!", "UI_FAILED_TIMEUP": "Time up!",
    "UI_FAILED_TOOSLOW": "Too slow!",
    "UI_GENERAL_BACK": "Back", "UI_GENERAL_CANCEL": "Cancel", "UI_GENERAL_CONTINUE": "Continue",
    "UI_GENERAL_EXIT": "Exit", "UI_GENERAL_NO": "No", "UI_GENERAL_OK": "OK",
    "UI_GENERAL_RESTART": "Restart", "UI_GENERAL_RETRY": "Retry", "UI_GENERAL_YES": "Yes",
    "UI_IAP_TITLE": "Shop", "UI_IAP_ACTIVATE": "Activate", "UI_IAP_BUY": "Buy",
    "UI_IAP_NOCONNECTION": "No connection.", "UI_IAP_NONEAVAILABLE": "Nothing available.",
    "UI_IAP_RETRIEVINGPRODUCTS": "Loading...", "UI_IAP_STATE_ACTIVE": "Active",
    "UI_IAP_STATE_PURCHASED": "Purchased",
    "UI_LEADERBOARD_ERROR": "Leaderboards unavailable.", "UI_LEADERBOARD_WAIT": "Please wait...",
    "UI_LEVEL_CONSTRUCTION_TITLE": "Coming soon", "UI_LEVEL_CONSTRUCTION_1": "Under construction",
    "UI_LEVEL_CONSTRUCTION_2": "Come back later",
    "UI_LEVEL_INFO_1": "Cleared in {0}", "UI_LEVEL_INFO_2": "Unlocked {0}/{1}, cleared {2}/{3}",
    "UI_LEVEL_INFO_3": "{0} more acorns to unlock",
    "UI_MUSIC_ERROR_TITLE": "Music", "UI_MUSIC_ERROR_MSG": "Music could not play.",
    "UI_MUSIC_PROMPT_TITLE": "Music", "UI_MUSIC_PROMPT_MSG": "Stop your music and play ours?",
    "UI_OPTIONS_TITLE": "Options", "UI_OPTIONS_MUSIC_VOL": "Music volume",
    "UI_OPTIONS_SFX_VOL": "Sound volume", "UI_OPTIONS_VOL_OFF": "Off",
    "UI_OPTIONS_REPLAY": "Intro", "UI_OPTIONS_REPLAY_BUTTON": "Replay",
    "UI_OPTIONS_RESET": "Progress", "UI_OPTIONS_RESET_BUTTON": "Reset",
    "UI_OPTIONS_POPUP_TITLE": "Reset progress", "UI_OPTIONS_POPUP_MESSAGE": "Are you sure?",
    "UI_OPTIONS_POPUP_DETAIL": "All progress will be lost.",
    "UI_PAUSED_TITLE": "Paused", "UI_PAUSE_POPUP_DETAIL": "Progress in this level will be lost.",
    "UI_PROGRESS_ACORNS": "{0} acorns", "UI_PROGRESS_PERCENTAGE": "{0:0}%",
    "UI_PROGRESS_YEAR": "Year {0}",
    "UI_PROGRESS_STAT_1": "Acorns", "UI_PROGRESS_STAT_2": "Boss acorns",
    "UI_PROGRESS_STAT_3": "Fruit cleared", "UI_PROGRESS_STAT_4": "Speed runs",
    "UI_PROGRESS_FE_STAT_1": "Levels cleared", "UI_PROGRESS_FE_STAT_2": "Bosses beaten",
    "UI_PROGRESS_FE_STAT_3": "Fruit cleared", "UI_PROGRESS_FE_STAT_4": "Speed runs",
    "UI_RESULTS_ACORNS": "Acorns", "UI_RESULTS_BEST": "Best {0}", "UI_RESULTS_BOSS": "Boss beaten!",
    "UI_RESULTS_CLEARTIME": "Time {0}", "UI_RESULTS_FRUITCLEARED": "All fruit!",
    "UI_RESULTS_FRUITFINISH": "Fruity finish", "UI_RESULTS_NEWRECORD": "New record!",
    "UI_RESULTS_SPEEDRUN": "Speed run {0}", "UI_RESULTS_SPEEDY": "Speedy!",
    "UI_RESULTS_UNLOCK": "Unlocked",
    "UI_TITLESCREEN_START": "Start", "UI_TITLESCREEN_CONTINUE": "Continue",
    "UI_TITLESCREEN_OPTIONS": "Options", "UI_TITLESCREEN_CREDITS": "Credits",
    "UI_TITLESCREEN_ACHIEVEMENTS": "Achievements", "UI_TITLESCREEN_LEADERBOARDS": "Leaderboards",
    "UI_TUTORIAL_TICKTOCK": "Collect every acorn", "UI_TUTORIAL_COSTUMES": "Fruit wins costumes",
    "UI_TUTORIAL_JUMPON": "Jump on enemies", "UI_TUTORIAL_POWERUPS": "Grab power-ups",
    "UI_TUTORIAL_BABIES": "Save the babies", "UI_TUTORIAL_GRAPPLEJUMP": "Jump to grapple",
    "UI_TUTORIAL_GRAPPLEGRAB": "Hold to swing", "UI_TUTORIAL_BOSSRACE": "Race the boss",
    "UI_TUTORIAL_SMASH": "Smash blocks", "UI_TUTORIAL_TOGGLE": "Toggle blocks",
}
for i in range(5):
    STRINGS["YEAR_%d" % i] = "Year %d" % (i + 1)
for n in [9, 10, 11, 12, 13, 14, 15, 16, 17, 19, 20, 21, 22, 23, 24, 25, 27, 28, 30, 32]:
    STRINGS["ACHIEVEMENT_NAME_%d" % n] = "Achievement %d" % n
    STRINGS["ACHIEVEMENT_DESC_%d" % n] = "Achievement %d earned." % n
    STRINGS["ACHIEVEMENT_LOCKED_DESC_%d" % n] = "Achievement %d locked." % n
for part, count in [("HEAD", 9), ("FACE", 6), ("BODY", 8), ("ROPE", 7)]:
    for n in range(1, count + 1):
        STRINGS["CUSTOM_%s_%d" % (part, n)] = "%s %d" % (part.capitalize(), n)
for c in range(1, 5):  # CGameData.LoadLevelMetaData: LEVEL_{chapter}_{season}_{stage}
    for s in range(1, 5):
        for t in range(1, 6):
            STRINGS["LEVEL_%d_%d_%d" % (c, s, t)] = "Level %d-%d-%d" % (c, s, t)

# ---------------------------------------------------------------- level layout
MAP_W, MAP_H = 32, 16          # tiles are 64 x 48 world units, y grows downwards
FLOOR_ROW = MAP_H - 2          # top of the floor is at y = 14 * 48 = 672
FLOOR_Y = FLOOR_ROW * 48
ACORNS_IN_LEVEL = 3


def level_entities():
    # (Type, TypeID, x, y, Text, ExtraData) - ids from EEntityTypeID
    e = [("SpawnPoint", 0, 160, FLOOR_Y - 8, "", ""),
         ("Signpost", 29, 480, FLOOR_Y, "", "acorns.png"),
         ("PickupAcorn", 2, 704, FLOOR_Y - 40, "", ""),
         ("PickupAcorn", 2, 960, FLOOR_Y - 40, "", ""),
         ("PickupAcorn", 2, 1216, FLOOR_Y - 40, "", ""),
         ("Exit", 12, 1728, FLOOR_Y, "", "")]
    out = []
    for uid, (typ, tid, x, y, text, extra) in enumerate(e, start=1):
        out.append(
            "      <Item>\n"
            "        <Type>%s</Type>\n        <TypeID>%d</TypeID>\n        <UID>%d</UID>\n"
            "        <LinkUID>0</LinkUID>\n        <Speed>0</Speed>\n        <Phase>0</Phase>\n"
            "        <Motion>0</Motion>\n        <Text>%s</Text>\n"
            "        <ExtraData>%s</ExtraData>\n        <Position>%d %d 0</Position>\n"
            "        <Scale>1 1</Scale>\n        <Rotation>0</Rotation>\n      </Item>\n"
            % (typ, tid, uid, escape(text), escape(extra), x, y))
    return "".join(out)


def level_xml():
    rows = []
    for y in range(MAP_H):
        row = []
        for x in range(MAP_W):
            if y == MAP_H - 1 or x == 0 or x == MAP_W - 1:
                row.append(1)          # border: visible, solid
            elif y == FLOOR_ROW:
                row.append(2)          # normal solid tile
            else:
                row.append(0)          # empty
        rows.append(" ".join(str(v) for v in row))
    tiles = "\n      ".join(rows)
    return ('<?xml version="1.0" encoding="utf-8"?>\n'
            "<!-- Placeholder level: a walled box with a floor, the player's start, a signpost,\n"
            "     three acorns and the exit. Tile ids: 0 empty, 1 border, 2 solid (CTileMap). -->\n"
            "<XnaContent>\n  <Asset Type=\"TwoDeeXNA.SceneData\">\n"
            "    <tileMapWidth>%d</tileMapWidth>\n    <tileMapHeight>%d</tileMapHeight>\n"
            "    <tileMap>\n      %s\n    </tileMap>\n    <levelEntities>\n%s"
            "    </levelEntities>\n  </Asset>\n</XnaContent>\n"
            % (MAP_W, MAP_H, tiles, level_entities()))


def levelmeta_xml():
    # Read raw by CGameData.LoadLevelMetaData from "Content/levels/levelmeta.xml".
    lines = ['<?xml version="1.0" encoding="utf-8"?>', "<LevelMetaData>", "  <Levels>"]
    for c in range(1, 5):
        for s in range(1, 5):
            for t in range(1, 6):
                lines.append('    <Level Chapter="%d" Season="%d" Level="%d" Exists="1" '
                             'Acorns="%d" TimeLimit="120" ParTime="60" />'
                             % (c, s, t, ACORNS_IN_LEVEL))
    lines += ["  </Levels>", "</LevelMetaData>", ""]
    return "\n".join(lines)


# ---------------------------------------------------------------- font
# A 256x256 page of 16 x 32 cells, 16 to a row, for the codes 32..126 in order. Each glyph is
# drawn 24 pixels high with its baseline 24 pixels down its cell, and its whole cell is its
# rectangle.
FONT_H = 32
FONT_TTF = "/usr/share/fonts/truetype/dejavu/DejaVuSansMono.ttf"   # fonts-dejavu-core
CONVERT = "/usr/bin/convert"                                        # imagemagick


def font_page(path):
    cmd = [CONVERT, "-size", "256x256", "xc:none", "-font", FONT_TTF, "-pointsize", "24",
           "-fill", "white"]
    for i, code in enumerate(range(32, 127)):
        # -annotate reads "%" and "\\" as escapes, and a leading "@" as a file name.
        text = chr(code).replace("\\", "\\\\").replace("%", "%%").replace("@", "\\@")
        if code != 32:
            cmd += ["-annotate", "+%d+%d" % (i % 16 * 16 + 1, i // 16 * 32 + 24), text]
    subprocess.check_call(cmd + ["-strip", "PNG32:" + path])


def font_xml():
    items = []
    for i, code in enumerate(range(32, 127)):
        col, row = i % 16, i // 16
        # Space draws nothing (missing glyphs fall back to it).
        w, h = (0, 0) if code == 32 else (16, 32)
        items.append("      <Item><id>%d</id><fX>%d</fX><fY>%d</fY><fWidth>%d</fWidth>"
                     "<fHeight>%d</fHeight><fXOfs>0</fXOfs><fYOfs>0</fYOfs>"
                     "<fXAdvance>15</fXAdvance></Item>" % (code, col * 16, row * 32, w, h))
    return ('<?xml version="1.0" encoding="utf-8"?>\n'
            "<!-- Placeholder bitmap font: each printable ASCII character drawn from DejaVu Sans\n"
            "     Mono on one page (%s, in the font's own folder). -->\n"
            "<XnaContent>\n  <Asset Type=\"TwoDeeXNA.FontData\">\n"
            "    <fHeight>%d</fHeight>\n    <pages>\n      <Item>%s</Item>\n    </pages>\n"
            "    <chars>\n%s\n    </chars>\n    <kernings />\n  </Asset>\n</XnaContent>\n"
            % (FONT_PAGE, FONT_H, FONT_PAGE, "\n".join(items)))


def strings_xml():
    items = "".join("      <Item><Key>%s</Key><Value>%s</Value></Item>\n"
                    % (escape(k), escape(v)) for k, v in sorted(STRINGS.items()))
    return ('<?xml version="1.0" encoding="utf-8"?>\n<XnaContent>\n'
            "  <Asset Type=\"TwoDeeXNA.LocalisationData\">\n    <Strings>\n%s"
            "    </Strings>\n  </Asset>\n</XnaContent>\n" % items)


CREDITS = """$Credits
!Placeholder content
Blank images,
silent sounds,
plain text.
---
$Built with
!MonoGame
MonoGame.Framework.
DesktopGL
---
"""


def flat_png(w, h, rgb):
    # A 1-bit palette image: every pixel is entry 0, the colour.
    raw = b"\x00" * ((1 + (w + 7) // 8) * h)

    def chunk(t, d):
        return struct.pack(">I", len(d)) + t + d + struct.pack(">I", zlib.crc32(t + d) & 0xffffffff)
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 1, 3, 0, 0, 0))
            + chunk(b"PLTE", bytes(rgb)) + chunk(b"IDAT", zlib.compress(raw, 9))
            + chunk(b"IEND", b""))


def write(path, data):
    mode = "wb" if isinstance(data, bytes) else "w"
    with open(path, mode, **({} if mode == "wb" else {"newline": "\n"})) as f:
        f.write(data)


_SPELLINGS = {}


def spell(path):
    """mgcb 3.8.1 keeps only the last /build or /copy of each source path (compared as a
    string), so each further use of one source is spelt with one more "./" in it."""
    k = _SPELLINGS.get(path, 0)
    _SPELLINGS[path] = k + 1
    head, tail = path.rsplit("/", 1)
    return head + "/" + "./" * k + tail


def mgcb():
    L = ["# Placeholder content for LittleAcornsXNA. Generated by make_placeholders.py.",
         "# Build (x64 only), in this folder:",
         "#   dotnet tool restore",
         "#   dotnet build ContentTypes -c Release -o ContentTypes/bin",
         "#   DOTNET_ROLL_FORWARD=Major dotnet mgcb /@:Content.mgcb",
         "# The /reference is ContentTypes: the engine's FontData, SceneData and LocalisationData",
         "# built against the builder's own MonoGame.Framework (it cannot load the 3.8.3 build).",
         "# One source serves many names. mgcb keeps only the last use of a source path as",
         "# spelt, so each further use of the same source adds one \"./\" to its path.",
         "",
         "#----------------------------- Global Properties ----------------------------#",
         "/outputDir:built",
         "/intermediateDir:obj",
         "/platform:DesktopGL",
         "/config:",
         "/profile:Reach",
         "/compress:True",
         "",
         "#-------------------------------- References --------------------------------#",
         "/reference:ContentTypes/bin/TwoDeeXNA.dll",
         "",
         "#---------------------------------- Content ---------------------------------#",
         ""]
    L += ["# Textures: a blank 256x256 image of its own colour for every texture name, and the",
          "# font page under every font folder."]
    for src, n in ([(texture_src(n), n) for n in TEXTURES]
                   + [("src/fontpage.png", n) for n in FONT_PAGE_TEXTURES]):
        L += ["#begin %s" % src, "/importer:TextureImporter", "/processor:TextureProcessor",
              "/processorParam:ColorKeyEnabled=False", "/processorParam:GenerateMipmaps=False",
              "/processorParam:PremultiplyAlpha=True", "/processorParam:ResizeToPowerOfTwo=False",
              "/processorParam:MakeSquare=False", "/processorParam:TextureFormat=Color",
              "/build:%s;%s" % (spell(src), n), ""]
    L += ["# Sound effects: one short silent WAV under every sound name."]
    for n in SOUNDS:
        L += ["#begin src/silence.wav", "/importer:WavImporter", "/processor:SoundEffectProcessor",
              "/processorParam:Quality=Best", "/build:%s;%s" % (spell("src/silence.wav"), n), ""]
    L += ["# Fonts (XML TwoDeeXNA.FontData)."]
    for n in FONTS:
        L += ["#begin src/font.xml", "/importer:XmlImporter", "/processor:PassThroughProcessor",
              "/build:%s;%s" % (spell("src/font.xml"), n), ""]
    L += ["# Strings (XML TwoDeeXNA.LocalisationData).",
          "#begin src/strings_en-US.xml", "/importer:XmlImporter",
          "/processor:PassThroughProcessor", "/build:src/strings_en-US.xml;Localisations/strings_en-US", ""]
    L += ["# Levels (XML TwoDeeXNA.SceneData): one level under every level name."]
    for n in LEVELS:
        L += ["#begin src/level.xml", "/importer:XmlImporter", "/processor:PassThroughProcessor",
              "/build:%s;%s" % (spell("src/level.xml"), n), ""]
    L += ["# Raw files, copied as they are."]
    for n in MUSIC:
        L += ["#begin src/music_silence.wav", "/copy:%s;%s" % (spell("src/music_silence.wav"), n), ""]
    L += ["#begin src/credits.txt", "/copy:src/credits.txt;credits.txt", "",
          "#begin src/levelmeta.xml", "/copy:src/levelmeta.xml;levels/levelmeta.xml", ""]
    return "\n".join(L)


def main():
    os.makedirs(SRC, exist_ok=True)
    for n in TEXTURES:
        path = os.path.join(HERE, texture_src(n))
        os.makedirs(os.path.dirname(path), exist_ok=True)
        write(path, flat_png(256, 256, texture_colour(n)))
    if not os.path.exists(os.path.join(SRC, "fontpage.png")):
        font_page(os.path.join(SRC, "fontpage.png"))
    write(os.path.join(SRC, "font.xml"), font_xml())
    write(os.path.join(SRC, "strings_en-US.xml"), strings_xml())
    write(os.path.join(SRC, "level.xml"), level_xml())
    write(os.path.join(SRC, "levelmeta.xml"), levelmeta_xml())
    write(os.path.join(SRC, "credits.txt"), CREDITS)
    sox = shutil.which("sox")
    if not os.path.exists(os.path.join(SRC, "silence.wav")) and sox:
        subprocess.check_call([sox, "-n", "-r", "22050", "-c", "1", "-b", "16",
                               os.path.join(SRC, "silence.wav"), "trim", "0", "0.1"])
    if not os.path.exists(os.path.join(SRC, "music_silence.wav")) and sox:
        subprocess.check_call([sox, "-n", "-r", "22050", "-c", "2", "-e", "ms-adpcm",
                               os.path.join(SRC, "music_silence.wav"), "trim", "0", "1"])
    write(os.path.join(HERE, "Content.mgcb"), mgcb() + "\n")
    print("textures %d, sounds %d, fonts %d, levels %d, music %d, strings %d"
          % (len(TEXTURES) + len(FONT_PAGE_TEXTURES), len(SOUNDS), len(FONTS), len(LEVELS), len(MUSIC), len(STRINGS)))


if __name__ == "__main__":
    main()
