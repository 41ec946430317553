#!/usr/bin/env python3
# Writes nativeengine_gen.c: one stand-in function for every [DllImport("nativeengine")] in the
# C# sources that nativeengine_core.c does not define itself. Run from anywhere: python3 gen.py
import glob, os, re

HERE = os.path.dirname(os.path.abspath(__file__))
ROOT = os.path.normpath(os.path.join(HERE, '..', '..'))
STRUCTS = {'Matrix4': 'ne_Matrix4', 'Vector4': 'ne_Vector4', 'SceneStats': 'ne_SceneStats', 'RenderNativeData': 'ne_RenderNativeData',
           'RenderShapeData': 'ne_RenderShapeData', 'GlitchVertexDescriptor': 'ne_GlitchVertexDescriptor',
           'EditTextDefinitionData': 'ne_EditTextDefinitionData', 'TextfieldMetrics': 'ne_TextfieldMetrics'}
INTS = {'int': 'int', 'Int32': 'int', 'uint': 'unsigned', 'UInt32': 'unsigned', 'short': 'short', 'ushort': 'unsigned short',
        'long': 'long long', 'Int64': 'long long', 'ulong': 'unsigned long long', 'UInt64': 'unsigned long long', 'byte': 'unsigned char'}
# Bytes behind an IntPtr that points at a struct value (Vector2, Vector3, Quaternion, Color).
SIZES = {'ClearColor': 16, 'ProjectionOffset': 8, 'GlyphTextureCacheSize': 8, 'BitmapTextureCacheSize': 8,
         'Vector2Value': 8, 'Vector3Value': 12, 'QuaternionValue': 16, 'ColorValue': 16, 'LightColor': 16}
# Properties whose setter and getter do not share a Set/Get name.
ALIAS = {'InputManager_ShowCursor': 'CursorVisible', 'InputManager_IsCursorVisible': 'CursorVisible',
         'ColladaManager_KeepInCache': 'CacheActivated', 'ColladaManager_IsCacheActivated': 'CacheActivated',
         'NativeGraphics_enableAntiAliasing': 'EnabledAntiAliasing'}
# What the device reports before anything is set.
DEFAULTS = {'GameApplication_IsNullDriver': '1', 'GameApplication_GetPlatformId': '2', 'GameApplication_GetReachabilityStatus_private': '1',
            'TrackingManager_IsInternetAvailable': '1', 'InputManager_HasTouchCapabilities': '1', 'SWFFile_GetFPS': '30', 'SWFFile_GetCameraDistance': '1000',
            'AnimationBinderComponent_GetClipIndex': '-1', 'AnimationBinderComponent_GetTimeScale': '1', 'AnimatorComponent_GetGlobalTimeScale_private': '1',
            'NativeWorldObject_GetScale': '1', 'GameOptionManager_GetDevicePixelWidth': 'NE_SCREEN_W', 'GameOptionManager_GetDevicePixelHeight': 'NE_SCREEN_H'}
KEYARG = re.compile(r'idx|index|unit|id$|key|name|modifier|pref', re.I)


def split_params(s):
    out, depth, cur = [], 0, ''
    for ch in s:
        depth += ch in '[(' and 1 or ch in '])' and -1 or 0
        if ch == ',' and depth == 0:
            out.append(cur); cur = ''
        else:
            cur += ch
    return [p.strip() for p in out + [cur] if p.strip()]


def ctype(t, attrs, delegates, structs=()):
    t = t.replace('global::', '').replace('System.', '')
    short = t.split('.')[-1]
    if short in ('IntPtr', 'NULL') or short in delegates: return 'void *', 'p'
    if short == 'string': return ('char *' if attrs == 'ret' else 'const char *'), 's'
    if short == 'StringBuilder': return 'char *', 'x'
    if short == 'bool': return ('unsigned char' if re.search(r'\b[UI]1\b', attrs or '') else 'int'), 'i'
    if short in ('float', 'Single', 'double', 'Double'): return ('float' if short in ('float', 'Single') else 'double'), 'f'
    if short in STRUCTS: return STRUCTS[short], 'struct'
    if short in structs: raise SystemExit('gen.py: give struct %s a C layout in nativeengine.h and STRUCTS' % short)
    if short == 'void': return 'void', 'void'
    return INTS.get(short, 'int'), 'i'  # enums pass as their int value


def prop(cls, entry):
    if entry in ALIAS: return ALIAS[entry]
    m = entry[len(cls) + 1:]
    m = re.sub(r'(_private)?\d?$', '', m)  # overloads carry a digit: GetDatabase0
    m = re.sub(r'^(Get|Set|get|set|is)(?=[A-Z])', '', m)
    return re.sub(r'^Is(?=[A-Z])', '', m)


def main():
    sources = [f for f in glob.glob(ROOT + '/**/*.cs', recursive=True) if '/bin/' not in f and '/obj/' not in f]
    texts = [open(f, encoding='utf-8-sig').read() for f in sorted(sources)]
    delegates = set(re.findall(r'\bdelegate\s+[\w\.\[\]<>]+\s+(\w+)\s*\(', '\n'.join(texts)))
    structs = set(re.findall(r'\bstruct\s+(\w+)', '\n'.join(texts)))
    core = open(os.path.join(HERE, 'nativeengine_core.c')).read()
    done = set(re.findall(r'^NE_API\s+[\w \*]+?\b(\w+)\(', core, re.M))
    decls = {}
    for src in texts:
        for m in re.finditer(r'\[(?:System\.Runtime\.InteropServices\.)?DllImport(?:Attribute)?\s*\(\s*"nativeengine"([^\]]*)\)\]', src):
            d = re.sub(r'//[^\n]*', '', src[m.end():src.index(';', m.end())]).replace('global::', '').replace('System.Runtime.InteropServices.', '')
            ret_attr = re.search(r'\[return:\s*MarshalAs\(UnmanagedType\.(\w+)\)\]', d)
            d = re.sub(r'\[return:[^\]]*\]', '', d)
            mm = re.search(r'extern\s+(?:static\s+)?([\w\.]+)\s+(\w+)\s*\((.*)\)\s*$', d, re.S)
            ep = re.search(r'EntryPoint\s*=\s*"([^"]+)"', m.group(1))
            params = []
            for p in split_params(mm.group(3)):
                pm = re.match(r'((?:\[[^\]]*\]\s*)*)(?:(ref|out|in)\s+)?([\w\.]+(?:\[\])?)\s+(\w+)$', p)
                ct, kind = ctype(pm.group(3).replace('[]', ''), pm.group(1), delegates, structs)
                if pm.group(3).endswith('[]'): ct, kind = 'void *', 'p'  # arrays pass as pointers
                elif pm.group(2) in ('ref', 'out'): ct, kind = ct.replace('const ', '') + ('*' if ct.endswith('*') else ' *'), pm.group(2)[0] + kind
                params.append((ct, kind, pm.group(4)))
            decls[ep.group(1) if ep else mm.group(2)] = (ctype(mm.group(1), ret_attr and ret_attr.group(1) or 'ret', delegates, structs), params)
    setters = {}
    for e, (ret, params) in decls.items():
        cls = e.split('_')[0]
        if ret[1] == 'void' and params and (e[len(cls) + 1:].startswith('Set') or e in ALIAS):
            setters[(cls, prop(cls, e))] = params[-1][1]
    out = ['/* GENERATED by gen.py from the C# [DllImport("nativeengine")] declarations; do not edit. */',
           '/* Stand-in for the native library "nativeengine": see nativeengine_core.c. */', '#include "nativeengine.h"', '']
    for e in sorted(decls):
        if e in done: continue
        (rt, rk), params = decls[e]
        cls = e.split('_')[0]
        method = e[len(cls) + 1:]
        sig = ', '.join('%s%s%s' % (t, '' if t.endswith('*') else ' ', n) for t, _, n in params) or 'void'
        body = ['(void)%s;' % n for _, _, n in params]
        h = params[0][2] if params and params[0][0] == 'void *' and (params[0][2] == 'self' or params[0][2].lower() == cls.lower()) else 'NULL'
        rest = params[1:] if h != 'NULL' else params
        key = '%s.%s' % (cls, prop(cls, e))
        is_setter = rk == 'void' and rest and (method.startswith('Set') or e in ALIAS)
        keyargs = [(t, k, n) for t, k, n in (rest[:-1] if is_setter else rest) if k in ('i', 's') and KEYARG.search(n)]
        fmt = key + ''.join('#%s' if k == 's' else '#%lld' for _, k, _ in keyargs)
        keyline = 'NE_KEY(%s);' % ', '.join(['"%s"' % fmt] + [n if k == 's' else '(long long)' + n for _, k, n in keyargs])
        size = SIZES.get(prop(cls, e))
        outs = [(t, k, n) for t, k, n in params if k[0] == 'o']
        for t, k, n in outs:  # out values: the kept value of a getter's single out, else zero
            kept = len(outs) == 1 and method.startswith('Get') and k in ('oi', 'of', 'ostruct')
            body += [keyline] * (kept and keyline not in body) + ['if (%s) memset(%s, 0, sizeof *%s);' % (n, n, n)]
            body += ['if (%s) ne_take(%s, k, %s, sizeof *%s);' % (n, h, n, n) if k == 'ostruct' else 'if (%s) *%s = (%s)ne_get_%s(%s, k, 0);' % (n, n, t[:-2], k[1], h)] * kept
        if rk == 'p' and (method.startswith('Construct') or method.startswith('Create')):
            keep = {'i': 'ne_set_i', 'f': 'ne_set_f', 'p': 'ne_set_p', 's': 'ne_set_s'}
            body += ['void *h = ne_new();'] + ['%s(h, "%s.%s", %s);' % (keep[k], cls, n, n) for t, k, n in params if k in keep] + ['return h;']
        elif is_setter:
            t, k, n = rest[-1]
            put = {'i': 'ne_set_i(%s, k, %s);', 'f': 'ne_set_f(%s, k, %s);', 's': 'ne_set_s(%s, k, %s);', 'struct': 'ne_put(%s, k, &%s, sizeof %s);'}
            if k == 'p' and size: line = 'if (%s) ne_put(%s, k, %s, %d);' % (n, h, n, size)
            elif k == 'p': line = 'ne_set_p(%s, k, %s);' % (h, n)
            else: line = put[k] % ((h, n, n) if k == 'struct' else (h, n))
            body += [keyline, line]
        elif rk == 'void' and rest and rest[-1][2] == 'ret' and size:
            body += [keyline, 'if (ret) ne_take(%s, k, ret, %d);' % (h, size)]
        elif rk in ('i', 'f'):
            body += [keyline, 'return (%s)ne_get_%s(%s, k, %s);' % (rt, rk, h, DEFAULTS.get(e, '0'))]
        elif rk == 's':  # a returned string is a malloc'd copy that the runtime frees
            body += [keyline, 'const char *s = ne_get_p(%s, k, NULL);' % h, 'return strdup(s ? s : "");']
        elif rk == 'p' and (cls, prop(cls, e)) in setters:
            body += [keyline, 'return ne_get_p(%s, k, NULL);' % h]
        elif rk == 'p':
            body += [keyline, 'void *p = ne_get_p(%s, k, NULL);' % h, 'return p ? p : ne_blob(%s, k);' % h]
        elif rk == 'struct':
            body += [keyline, '%s r;' % rt, 'memset(&r, 0, sizeof r);', 'ne_take(%s, k, &r, sizeof r);' % h, 'return r;']
        body = [b for b in body if not b.startswith('(void)') or not re.search(r'\b%s\b' % b[6:-1], ' '.join(body[len(params):]))]
        out += ['NE_API %s%s%s(%s)' % (rt, '' if rt.endswith('*') else ' ', e, sig), '{'] + ['\t' + b for b in body] + ['}', '']
    open(os.path.join(HERE, 'nativeengine_gen.c'), 'w').write('\n'.join(out))
    print('%d imports, %d in nativeengine_core.c, %d generated' % (len(decls), len(decls.keys() & done), len(decls.keys() - done)))


main()
