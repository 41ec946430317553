/*
 * Stand-in for the native library "nativeengine" (see nativeengine_core.c).
 * Shared by the hand-written core and the generated exports: the value store and the
 * by-value struct layouts that the C# declarations pass or return.
 */
#ifndef NATIVEENGINE_H
#define NATIVEENGINE_H

#include <stddef.h>
#include <stdio.h>
#include <string.h>

#define NE_API __attribute__((visibility("default")))
#define NE_INTERNAL __attribute__((visibility("hidden")))

/* Builds the store key of a property: "Class.Property" plus "#arg" for each index argument. */
#define NE_KEY(...) char k[512]; snprintf(k, sizeof k, __VA_ARGS__)

/* The device's screen: AndroidHost's display, which the game's layouts are made for (the launcher activity runs in portrait). */
#define NE_SCREEN_W 1080
#define NE_SCREEN_H 1920

/* Layouts of the structs passed or returned by value. */
typedef struct { float m[16]; } ne_Matrix4;
typedef struct { float x, y, z, w; } ne_Vector4;
typedef struct { int drawCalls, triangles, visibleNodes, totalNodes; } ne_SceneStats;
typedef struct { float matrix[16]; float colorTransform[8]; } ne_RenderNativeData;
typedef struct { int characterID; float matrix[16]; float colorTransform[8]; } ne_RenderShapeData;
typedef struct { void *handle; } ne_GlitchVertexDescriptor;
/* A text field's format (EditTextDefinitionData) and the measure of a text in it (TextfieldMetrics). */
typedef struct
{
	float x, y, width, height;
	unsigned char wordWrap, multiline, password, readOnly, hasBorder, isHtml;
	const char *font;
	unsigned char bold, italic;
	int fontSize;
	unsigned char color[4];
	int maxLength, maxLines;
	const char *restrictPattern;
	int align, valign;
	float leftMargin, rightMargin, indent, leading, letterSpacing;
	const unsigned short *text;
	int gridFitType;
} ne_EditTextDefinitionData;
typedef struct { const unsigned short *text; int width, height, lineCount; } ne_TextfieldMetrics;

/* Fresh, non-null handle: a zeroed block that is never freed. */
NE_INTERNAL void *ne_new(void);

/* Values kept per handle (NULL for static functions) and key. */
NE_INTERNAL void ne_set_i(const void *h, const char *key, long long v);
NE_INTERNAL long long ne_get_i(const void *h, const char *key, long long def);
NE_INTERNAL void ne_set_f(const void *h, const char *key, double v);
NE_INTERNAL double ne_get_f(const void *h, const char *key, double def);
NE_INTERNAL void ne_set_p(const void *h, const char *key, void *v);
NE_INTERNAL void ne_set_s(const void *h, const char *key, const char *v);
/* Kept pointer, or the kept string / bytes; def when nothing is kept. */
NE_INTERNAL void *ne_get_p(const void *h, const char *key, void *def);
/* Copies n bytes in / out; ne_take returns 0 and leaves out as it is when nothing is kept. */
NE_INTERNAL void ne_put(const void *h, const char *key, const void *data, size_t n);
NE_INTERNAL int ne_take(const void *h, const char *key, void *out, size_t n);
/* A stable zeroed block per handle and key (an empty string, a zeroed struct or a sub-object). */
NE_INTERNAL void *ne_blob(const void *h, const char *key);

#endif
