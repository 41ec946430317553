/*
 * STAND-IN for the native library "nativeengine" (the maker's C++ engine under the managed
 * engine: renderer, input devices, tracking, options, watchdog). It is not the real library.
 * It draws nothing and talks to no device. It exports every function that the C# code declares
 * with [DllImport("nativeengine")], with C signatures matching the C# marshalling, and:
 *   - hands out fresh non-null handles from Construct/Create functions;
 *   - keeps the values it is handed: a setter's value comes back from its getter, per handle
 *     and property (X_SetFoo / X_GetFoo / X_SetFoo_private ...), indexed where the call has an
 *     index; a getter of something never set returns zero, NULL or a zeroed block;
 *   - keeps the callbacks it is given and calls them where the native engine would: the
 *     application's update callback from the frame loop below, InputManager's input callbacks
 *     for touches, mouse and key events, the keyboard visibility callbacks, the watchdog's
 *     time-out callback, and an animator's event callback: it plays the part of the animation
 *     graphs that the game waits for (a clip started by a play variable raises its end event
 *     after the clip's length, see "animators" below);
 *   - keeps the world transform that each scene node is handed and projects world points
 *     through a camera's (see "cameras" below);
 *   - numbers material parameters by name, and gives render targets and their color textures
 *     their sizes (the screen's is NE_SCREEN_W x NE_SCREEN_H);
 *   - measures a text field's text from its character count and font size (see "text" below);
 *   - reports the host's locale as the device's language;
 *   - reads the timelines of an SWF file (frames, sprites placed and removed; see "SWF files");
 *   - prints the shader defines that are added or removed, and the vibrations it plays.
 * nativeengine_core.c holds the value store and the functions with behaviour of their own;
 * nativeengine_gen.c (written by gen.py from the C# declarations) holds one short function for
 * every other import. When DllImports are added, re-run: python3 gen.py (in this folder).
 *
 * Exports for the hosts (the device OS's frame loop and touch screen), not called by the engine:
 *
 *   int NativeStub_RunFrames(int maxFrames, double maxSeconds)
 *       Runs the frame loop: calls the update callback kept by GameApplication_Construct once
 *       per frame, with frameTime = seconds since GameApplication_Construct and dt = seconds
 *       since the previous frame (no pacing), until the callback returns false, the application
 *       is destroyed (GameApplication_Destroy_private / GameApplication_Destruct) or asks to
 *       exit (DeviceEventDispatcherComponent_ExitApplication_private), or a limit is hit:
 *       maxFrames frames, maxSeconds seconds (a limit <= 0 is no limit). Returns the number of
 *       frames run (0 when no application is constructed or it is already destroyed).
 *
 *   void NativeStub_Touch(int phase, float x, float y)
 *       One touch-screen event (phase 0 down, 1 move, 2 up) at screen pixel (x, y): calls the
 *       touch-pad callback that InputManager registered (InputManager_RegisterInputCallbacks)
 *       with type Touchpad_Began / Touchpad_Moved / Touchpad_Ended (216 / 217 / 218), pad
 *       index 0, pointer id 0, force 1. Does nothing when no callback is registered.
 *
 *   void NativeStub_Key(int key)
 *       One press and release of a device key (an InputManager.Key value, such as Back for the
 *       Android back button): calls the keyboard callback that InputManager registered with
 *       type Key_Pressed, then Key_Released (204 / 205). Does nothing when no callback is
 *       registered.
 *
 *   int NativeStub_Haptics(int generator, int type)
 *       How many vibrations of that generator (HapticComponent.FeedbackGenerator) and type the
 *       device has played: HapticComponent_TriggerFeedback_private plays one, and prints it,
 *       while its component is enabled.
 */
#include "nativeengine.h"

#include <math.h>
#include <pthread.h>
#include <stdlib.h>
#include <time.h>
#include <unistd.h>

/* ---- value store ---------------------------------------------------------------------- */

typedef struct ne_entry
{
	struct ne_entry *next;
	const void *h;
	char *key;
	char kind; /* 'i' integer, 'f' floating, 'p' pointer, 'b' bytes or string */
	long long i;
	double f;
	void *p;
	size_t n;
	unsigned char *data;
} ne_entry;

#define NE_BUCKETS 4096
static ne_entry *ne_table[NE_BUCKETS];
static pthread_mutex_t ne_lock = PTHREAD_MUTEX_INITIALIZER;

static unsigned ne_hash(const void *h, const char *key)
{
	unsigned x = 2166136261u ^ (unsigned)((size_t)h >> 4);
	for (; *key; key++)
		x = (x ^ (unsigned char)*key) * 16777619u;
	return x % NE_BUCKETS;
}

/* Called with ne_lock held. */
static ne_entry *ne_find(const void *h, const char *key, int create)
{
	unsigned b = ne_hash(h, key);
	for (ne_entry *e = ne_table[b]; e; e = e->next)
		if (e->h == h && strcmp(e->key, key) == 0)
			return e;
	if (!create)
		return NULL;
	ne_entry *e = calloc(1, sizeof *e);
	e->h = h;
	e->key = strdup(key);
	e->next = ne_table[b];
	ne_table[b] = e;
	return e;
}

void *ne_new(void)
{
	return calloc(1, 256);
}

void ne_set_i(const void *h, const char *key, long long v)
{
	pthread_mutex_lock(&ne_lock);
	ne_entry *e = ne_find(h, key, 1);
	e->kind = 'i';
	e->i = v;
	pthread_mutex_unlock(&ne_lock);
}

void ne_set_f(const void *h, const char *key, double v)
{
	pthread_mutex_lock(&ne_lock);
	ne_entry *e = ne_find(h, key, 1);
	e->kind = 'f';
	e->f = v;
	pthread_mutex_unlock(&ne_lock);
}

void ne_set_p(const void *h, const char *key, void *v)
{
	pthread_mutex_lock(&ne_lock);
	ne_entry *e = ne_find(h, key, 1);
	e->kind = 'p';
	e->p = v;
	pthread_mutex_unlock(&ne_lock);
}

long long ne_get_i(const void *h, const char *key, long long def)
{
	pthread_mutex_lock(&ne_lock);
	ne_entry *e = ne_find(h, key, 0);
	long long v = !e ? def : e->kind == 'i' ? e->i : e->kind == 'f' ? (long long)e->f : e->kind == 'p' ? (long long)(size_t)e->p : def;
	pthread_mutex_unlock(&ne_lock);
	return v;
}

double ne_get_f(const void *h, const char *key, double def)
{
	pthread_mutex_lock(&ne_lock);
	ne_entry *e = ne_find(h, key, 0);
	double v = !e ? def : e->kind == 'f' ? e->f : e->kind == 'i' ? (double)e->i : def;
	pthread_mutex_unlock(&ne_lock);
	return v;
}

/* Called with ne_lock held. A grown value gets a new buffer; the old one stays valid for
   whoever still reads it (a string handed out earlier). */
static void ne_put_locked(ne_entry *e, const void *data, size_t n)
{
	if (!e->data || e->n < n)
		e->data = calloc(1, n < 256 ? 256 : n + 1);
	else
		memset(e->data, 0, e->n);
	memcpy(e->data, data, n);
	e->n = n < 256 ? 256 : n;
	e->kind = 'b';
}

void ne_put(const void *h, const char *key, const void *data, size_t n)
{
	pthread_mutex_lock(&ne_lock);
	ne_put_locked(ne_find(h, key, 1), data, n);
	pthread_mutex_unlock(&ne_lock);
}

void ne_set_s(const void *h, const char *key, const char *v)
{
	if (!v)
	{
		ne_set_p(h, key, NULL);
		return;
	}
	ne_put(h, key, v, strlen(v) + 1);
}

void *ne_get_p(const void *h, const char *key, void *def)
{
	pthread_mutex_lock(&ne_lock);
	ne_entry *e = ne_find(h, key, 0);
	void *v = !e ? def : e->kind == 'p' ? e->p : e->kind == 'b' ? (void *)e->data : e->kind == 'i' ? (void *)(size_t)e->i : def;
	pthread_mutex_unlock(&ne_lock);
	return v;
}

int ne_take(const void *h, const char *key, void *out, size_t n)
{
	pthread_mutex_lock(&ne_lock);
	ne_entry *e = ne_find(h, key, 0);
	int found = e && e->kind == 'b';
	if (found)
		memcpy(out, e->data, n < e->n ? n : e->n);
	pthread_mutex_unlock(&ne_lock);
	return found;
}

void *ne_blob(const void *h, const char *key)
{
	pthread_mutex_lock(&ne_lock);
	ne_entry *e = ne_find(h, key, 1);
	if (e->kind != 'b' && e->kind != 'p')
		ne_put_locked(e, "", 1);
	void *v = e->kind == 'p' ? e->p : e->data;
	pthread_mutex_unlock(&ne_lock);
	return v;
}

static double ne_now(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return ts.tv_sec + ts.tv_nsec / 1e9;
}

/* ---- application and frame loop ---------------------------------------------------------- */

typedef int (*ne_update_fn)(double frameTime, double dt);
typedef void (*ne_void_fn)(void);

static struct
{
	void *self;
	ne_update_fn update;
	ne_void_fn minimized, resumed, focusLost, focusGained, signalTask;
	volatile int destroyed;
	int frames;
	double startTime, lastFrame;
} ne_app;

NE_API void *GameApplication_Construct(void *update, void *appMinimized, void *appResumed, void *appFocusLost, void *appFocusGained)
{
	ne_app.self = ne_new();
	ne_app.update = (ne_update_fn)update;
	ne_app.minimized = (ne_void_fn)appMinimized;
	ne_app.resumed = (ne_void_fn)appResumed;
	ne_app.focusLost = (ne_void_fn)appFocusLost;
	ne_app.focusGained = (ne_void_fn)appFocusGained;
	ne_app.signalTask = NULL;
	ne_app.destroyed = 0;
	ne_app.frames = 0;
	ne_app.startTime = ne_app.lastFrame = ne_now();
	return ne_app.self;
}

NE_API void GameApplication_Destroy_private(void *self)
{
	if (self == ne_app.self)
		ne_app.destroyed = 1;
}

NE_API void GameApplication_Destruct(void *self)
{
	if (self == ne_app.self)
	{
		ne_app.destroyed = 1;
		ne_app.update = NULL;
	}
}

NE_API int GameApplication_GetFrameCounter(void *self)
{
	(void)self;
	return ne_app.frames;
}

NE_API void GameApplication_SetSignalTask_private(void *self, void *callback)
{
	(void)self;
	ne_app.signalTask = (ne_void_fn)callback;
}

NE_API int GameApplication_GetPropertyInt(const char *keyProperty, const char *nameProperty, int intDefault)
{
	NE_KEY("GameApplication.PropertyInt#%s#%s", keyProperty, nameProperty);
	return (int)ne_get_i(NULL, k, intDefault);
}

NE_API void GameApplication_SetPropertyInt(const char *keyProperty, const char *nameProperty, int value)
{
	NE_KEY("GameApplication.PropertyInt#%s#%s", keyProperty, nameProperty);
	ne_set_i(NULL, k, value);
}

NE_API void DeviceEventDispatcherComponent_ExitApplication_private(void *self, unsigned char restart)
{
	(void)self;
	(void)restart;
	ne_app.destroyed = 1;
}

NE_API int NativeStub_RunFrames(int maxFrames, double maxSeconds)
{
	double start = ne_now();
	int n = 0;
	while (ne_app.update && !ne_app.destroyed && (maxFrames <= 0 || n < maxFrames))
	{
		double t = ne_now();
		if (maxSeconds > 0 && t - start >= maxSeconds)
			break;
		double dt = t - ne_app.lastFrame;
		ne_app.lastFrame = t;
		ne_app.frames++;
		n++;
		if (!ne_app.update(t - ne_app.startTime, dt))
			break;
	}
	return n;
}

/* The frame loop that the device's OS runs for a standalone program: until the game quits. */
NE_API void MainLoop_Run(void)
{
	NativeStub_RunFrames(0, 0);
}

/* ---- input devices ------------------------------------------------------------------------ */

typedef int (*ne_mouse_fn)(unsigned type, int button, short x, short y, float wheel);
typedef int (*ne_key_fn)(unsigned type, unsigned short character, int key, int modifiers, int rawKeyCode);
typedef int (*ne_pad_button_fn)(unsigned type, int btnIndex);
typedef int (*ne_pad_sensor_fn)(unsigned type, int sensorIndex, float x, float y, float z);
typedef int (*ne_touch_fn)(unsigned type, int touchPadIndex, unsigned long long touchId, float force, short x, short y);
typedef void (*ne_keyboard_visibility_fn)(int screenW, int screenH, int x, int y, int w, int h);

static struct
{
	void *self;
	ne_mouse_fn mouse;
	ne_key_fn key;
	void *padConnection, *padPause, *padCursor;
	ne_pad_button_fn padButton;
	ne_pad_sensor_fn padSensor;
	ne_touch_fn touch;
	ne_void_fn deviceConnection;
	ne_keyboard_visibility_fn keyboardShow, keyboardHide;
	short mouseX, mouseY;
} ne_input;

NE_API void InputManager_RegisterInputCallbacks(void *self, void *mouse, void *key, void *padConnection, void *padPause, void *padButton, void *padCursor, void *padSensor, void *touch)
{
	ne_input.self = self;
	ne_input.mouse = (ne_mouse_fn)mouse;
	ne_input.key = (ne_key_fn)key;
	ne_input.padConnection = padConnection;
	ne_input.padPause = padPause;
	ne_input.padButton = (ne_pad_button_fn)padButton;
	ne_input.padCursor = padCursor;
	ne_input.padSensor = (ne_pad_sensor_fn)padSensor;
	ne_input.touch = (ne_touch_fn)touch;
}

NE_API void InputManager_UnregisterInputCallbacks(void *self)
{
	if (self != ne_input.self)
		return;
	ne_input.mouse = NULL;
	ne_input.key = NULL;
	ne_input.padConnection = ne_input.padPause = ne_input.padCursor = NULL;
	ne_input.padButton = NULL;
	ne_input.padSensor = NULL;
	ne_input.touch = NULL;
}

NE_API void InputManager_RegisterDeviceConnectionCallback(void *self, void *callback)
{
	(void)self;
	ne_input.deviceConnection = (ne_void_fn)callback;
}

NE_API void InputManager_UnregisterDeviceConnectionCallback(void *self)
{
	(void)self;
	ne_input.deviceConnection = NULL;
}

NE_API void InputManager_RegisterKeyboardVisibilityCallback(void *self, void *showCallback, void *hideCallback)
{
	(void)self;
	ne_input.keyboardShow = (ne_keyboard_visibility_fn)showCallback;
	ne_input.keyboardHide = (ne_keyboard_visibility_fn)hideCallback;
}

NE_API void InputManager_UnregisterKeyboardVisibilityCallback(void *self)
{
	(void)self;
	ne_input.keyboardShow = ne_input.keyboardHide = NULL;
}

/* The on-screen keyboard covers the lower 40% of the screen. */
NE_API void InputManager_ShowKeyboard(void *self, unsigned char visible)
{
	ne_set_i(self, "InputManager.KeyboardVisible", visible);
	ne_keyboard_visibility_fn cb = visible ? ne_input.keyboardShow : ne_input.keyboardHide;
	if (cb)
		cb(NE_SCREEN_W, NE_SCREEN_H, 0, NE_SCREEN_H * 6 / 10, NE_SCREEN_W, NE_SCREEN_H * 4 / 10);
}

NE_API void InputManager_TouchPressEvent(void *self, unsigned char pressed, int id, int x, int y)
{
	(void)self;
	if (ne_input.touch)
		ne_input.touch(pressed ? 216 : 218, 0, (unsigned long long)id, 1.0f, (short)x, (short)y);
}

NE_API void InputManager_TouchMoveEvent(void *self, int id, int x, int y)
{
	(void)self;
	if (ne_input.touch)
		ne_input.touch(217, 0, (unsigned long long)id, 1.0f, (short)x, (short)y);
}

NE_API void InputManager_MousePressEvent(void *self, unsigned char pressed, int buttonId, int x, int y)
{
	(void)self;
	ne_input.mouseX = (short)x;
	ne_input.mouseY = (short)y;
	if (ne_input.mouse)
		ne_input.mouse(pressed ? 200 : 201, buttonId, (short)x, (short)y, 0);
}

NE_API void InputManager_MouseMoveEvent(void *self, float x, float y)
{
	(void)self;
	ne_input.mouseX = (short)x;
	ne_input.mouseY = (short)y;
	if (ne_input.mouse)
		ne_input.mouse(202, -1, (short)x, (short)y, 0);
}

NE_API void InputManager_MouseWheelEvent(void *self, int id, int delta)
{
	(void)self;
	if (ne_input.mouse)
		ne_input.mouse(203, id, ne_input.mouseX, ne_input.mouseY, (float)delta);
}

NE_API void InputManager_KeyboardEvent(void *self, unsigned char pressed, int key)
{
	(void)self;
	if (ne_input.key)
		ne_input.key(pressed ? 204 : 205, 0, key, 0, key);
}

NE_API void InputManager_GamepadButtonEvent(void *self, unsigned char pressed, int key)
{
	(void)self;
	if (ne_input.padButton)
		ne_input.padButton(pressed ? 208 : 209, key);
}

NE_API void InputManager_GamepadSensorEvent(void *self, int sensorId, float v1, float v2)
{
	(void)self;
	if (ne_input.padSensor)
		ne_input.padSensor(213, sensorId, v1, v2, 0);
}

NE_API void NativeStub_Touch(int phase, float x, float y)
{
	if (phase < 0 || phase > 2 || !ne_input.touch)
		return;
	ne_input.touch(216 + (unsigned)phase, 0, 0, 1.0f, (short)x, (short)y);
}

NE_API void NativeStub_Key(int key)
{
	InputManager_KeyboardEvent(NULL, 1, key);
	InputManager_KeyboardEvent(NULL, 0, key);
}

/* ---- haptics: the device's vibrations ----------------------------------------------------- */

static int ne_haptics[3][3];

NE_API void HapticComponent_TriggerFeedback_private(void *self, int generator, int type)
{
	if (!ne_get_i(self, "HapticComponent.Enabled", 0) || generator < 0 || generator > 2 || type < 0 || type > 2)
		return;
	ne_haptics[generator][type]++;
	printf("[Haptic] feedback generator %d type %d\n", generator, type);
	fflush(stdout);
}

NE_API int NativeStub_Haptics(int generator, int type)
{
	return generator < 0 || generator > 2 || type < 0 || type > 2 ? 0 : ne_haptics[generator][type];
}

/* ---- shader defines: kept by name, printed when one is added or removed -------------------- */

static void ne_shader_define(const char *define, int on)
{
	NE_KEY("ColladaFactory.ShaderDefine#%s", define ? define : "");
	if (ne_get_i(NULL, k, 0) == on)
		return;
	ne_set_i(NULL, k, on);
	printf("[Graphics] shader define %s %s\n", define ? define : "", on ? "added" : "removed");
	fflush(stdout);
}

NE_API void ColladaFactory_AddShaderDefine(const char *define)
{
	ne_shader_define(define, 1);
}

NE_API void ColladaFactory_RemoveShaderDefine(const char *define)
{
	ne_shader_define(define, 0);
}

/* ---- watchdog: timers that call the time-out callback when not kept alive in time --------- */

typedef void (*ne_watchdog_fn)(int id);

NE_API void Watchdog_CreateTimer_private(void *self, int id, int timeoutSeconds)
{
	int n = (int)ne_get_i(self, "Watchdog.TimerCount", 0);
	NE_KEY("Watchdog.TimerId#%d", n);
	ne_set_i(self, k, id);
	ne_set_i(self, "Watchdog.TimerCount", n + 1);
	snprintf(k, sizeof k, "Watchdog.Timeout#%d", id);
	ne_set_f(self, k, timeoutSeconds);
	snprintf(k, sizeof k, "Watchdog.Elapsed#%d", id);
	ne_set_f(self, k, 0);
}

NE_API void Watchdog_Start_private(void *self)
{
	ne_set_i(self, "Watchdog.Running", 1);
}

NE_API void Watchdog_Stop_private(void *self)
{
	ne_set_i(self, "Watchdog.Running", 0);
}

NE_API void Watchdog_KeepAlive_private(void *self, int id)
{
	NE_KEY("Watchdog.Elapsed#%d", id);
	ne_set_f(self, k, 0);
}

NE_API void Watchdog_Update_private(void *self, float dt)
{
	if (!ne_get_i(self, "Watchdog.Running", 0))
		return;
	int n = (int)ne_get_i(self, "Watchdog.TimerCount", 0);
	for (int t = 0; t < n; t++)
	{
		NE_KEY("Watchdog.TimerId#%d", t);
		int id = (int)ne_get_i(self, k, 0);
		snprintf(k, sizeof k, "Watchdog.Timeout#%d", id);
		double timeout = ne_get_f(self, k, 0);
		snprintf(k, sizeof k, "Watchdog.Elapsed#%d", id);
		double elapsed = ne_get_f(self, k, 0) + dt;
		int timedOut = timeout > 0 && elapsed >= timeout;
		ne_set_f(self, k, timedOut ? 0 : elapsed);
		ne_watchdog_fn cb = (ne_watchdog_fn)ne_get_p(self, "Watchdog.WatchdogTimedOutCallback", NULL);
		if (timedOut && cb)
			cb(id);
	}
}

/* ---- meshes: parts with their counts and vertex / index data ------------------------------ */

NE_API int MeshComponent_InitCustomMesh_private(void *self)
{
	(void)self;
	return 1;
}

NE_API int MeshComponent_CreateMeshPart_private(void *self, int primitive, int vertexCount, int indexCount, ne_GlitchVertexDescriptor vertexDescriptor, void *material, unsigned char dynamicVertex, unsigned char dynamicIndex)
{
	(void)vertexDescriptor;
	(void)dynamicVertex;
	(void)dynamicIndex;
	int part = (int)ne_get_i(self, "MeshComponent.PartCount", 0);
	ne_set_i(self, "MeshComponent.PartCount", part + 1);
	NE_KEY("MeshComponent.PrimitiveType#%d", part);
	ne_set_i(self, k, primitive);
	snprintf(k, sizeof k, "MeshComponent.VertexCount#%d", part);
	ne_set_i(self, k, vertexCount);
	snprintf(k, sizeof k, "MeshComponent.IndexCount#%d", part);
	ne_set_i(self, k, indexCount);
	snprintf(k, sizeof k, "MeshComponent.Material#%d", part);
	ne_set_p(self, k, material);
	return part;
}

NE_API void MeshComponent_Clear_private(void *self)
{
	ne_set_i(self, "MeshComponent.PartCount", 0);
}

NE_API int MeshComponent_SetVertexData_private(void *self, int bufferIndex, int attribute, void *sourceBuffer, int count, int valueSize)
{
	NE_KEY("MeshComponent.VertexData#%d#%d", bufferIndex, attribute);
	if (sourceBuffer && count > 0 && valueSize > 0)
		ne_put(self, k, sourceBuffer, (size_t)count * valueSize);
	return count;
}

NE_API int MeshComponent_GetVertexData_private(void *self, int bufferIndex, int attribute, void *destBuffer, int count, int valueSize)
{
	NE_KEY("MeshComponent.VertexData#%d#%d", bufferIndex, attribute);
	if (destBuffer && count > 0 && valueSize > 0)
		ne_take(self, k, destBuffer, (size_t)count * valueSize);
	return count;
}

NE_API void MeshComponent_SetVertexData_private0(void *self, int bufferIndex, void *data, int dataSize)
{
	NE_KEY("MeshComponent.VertexData#%d", bufferIndex);
	if (data && dataSize > 0)
		ne_put(self, k, data, (size_t)dataSize);
}

NE_API int MeshComponent_SetIndexData_private(void *self, int bufferIndex, void *sourceBuffer, int count, int valueSize, unsigned char translate)
{
	(void)translate;
	NE_KEY("MeshComponent.IndexData#%d", bufferIndex);
	if (sourceBuffer && count > 0 && valueSize > 0)
		ne_put(self, k, sourceBuffer, (size_t)count * valueSize);
	return count;
}

NE_API int MeshComponent_GetIndexData_private(void *self, int bufferIndex, void *destBuffer, int count, int valueSize, unsigned char translate)
{
	(void)translate;
	NE_KEY("MeshComponent.IndexData#%d", bufferIndex);
	if (destBuffer && count > 0 && valueSize > 0)
		ne_take(self, k, destBuffer, (size_t)count * valueSize);
	return count;
}

/* ---- the rest with behaviour of their own ------------------------------------------------- */

/* ---- cameras: a scene node keeps the world transform that it is handed each frame; a camera
 * projects a world point to a screen ratio the way CameraComponent.ScreenRatioToWorld casts its
 * ray, the other way round: the point in the camera's axes (front +Z, right +X, up +Y), then
 * 0 to 1 from left to right and from top to bottom, (0.5, 0.5) straight ahead. The FOV (radians)
 * spans the width (FOVMode Horizontal, 0) or the height (Vertical, 1); the aspect ratio is the
 * one set, else the screen's. An orthogonal camera spans Magnification above and below. */

typedef struct { float x, y, z; } ne_Vector3;

static ne_Vector3 ne_cross(ne_Vector3 a, ne_Vector3 b)
{
	ne_Vector3 r = { a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x };
	return r;
}

NE_API void SceneNodeComponent_SetTransform_private(void *self, void *position, void *rotation, void *scale)
{
	ne_put(self, "SceneNodeComponent.Position", position, 12);
	ne_put(self, "SceneNodeComponent.Rotation", rotation, 16);
	(void)scale;
}

NE_API void CameraComponent_WorldToScreenRatio(void *self, void *worldPosition, void *ret)
{
	ne_Vector3 p = *(ne_Vector3 *)worldPosition, at = { 0, 0, 0 };
	ne_Vector4 q = { 0, 0, 0, 1 };
	ne_take(self, "SceneNodeComponent.Position", &at, sizeof at);
	ne_take(self, "SceneNodeComponent.Rotation", &q, sizeof q);
	/* The inverse rotation (the conjugate) of the offset, as Quaternion.Rotate turns a vector. */
	ne_Vector3 v = { p.x - at.x, p.y - at.y, p.z - at.z }, u = { -q.x, -q.y, -q.z };
	ne_Vector3 t = ne_cross(u, v);
	t.x *= 2, t.y *= 2, t.z *= 2;
	ne_Vector3 c = ne_cross(u, t);
	ne_Vector3 d = { v.x + t.x * q.w + c.x, v.y + t.y * q.w + c.y, v.z + t.z * q.w + c.z };
	double aspect = ne_get_f(self, "CameraComponent.AspectRatio", 0);
	if (aspect <= 0)
		aspect = (double)NE_SCREEN_W / NE_SCREEN_H;
	float r[2];
	if (ne_get_i(self, "CameraComponent.Orthogonal", 0))
	{
		double m = ne_get_f(self, "CameraComponent.Magnification", 0);
		r[0] = (float)(0.5 + d.x / (2 * aspect * m));
		r[1] = (float)(0.5 - d.y / (2 * m));
	}
	else
	{
		double half = tan(ne_get_f(self, "CameraComponent.FOV", 0) / 2);
		double tanH = ne_get_i(self, "CameraComponent.FOVMode", 0) == 1 ? half * aspect : half;
		r[0] = (float)((d.x / d.z / tanH + 1) / 2);
		r[1] = (float)((1 - d.y / d.z / (tanH / aspect)) / 2);
	}
	if (ret)
		memcpy(ret, r, sizeof r);
}

/* ---- animators: the part of the animation system that the game waits for ------------------
 * An animation graph plays a clip when one of its play variables is set true and raises an
 * event when the clip ends. The stand-in has no graphs and no clips: it keeps, per animator, the
 * time played of each play variable set true (the clip restarts at each set, stops when the
 * variable is set false) and, once that time reaches the clip's length, calls the event
 * callback with the event the graph would raise. A clip lasts the value kept under
 * "AnimatorComponent.ClipLength#<variable>" or "AnimatorComponent.ClipLength", else
 * NE_CLIP_MS milliseconds; the animator's global time scale speeds it up. */

#define NE_CLIP_MS 1000.0

typedef void (*ne_anim_event_fn)(const char *eventName);

NE_API void BaseAnimatorComponent_SetEventCallback_private(void *self, void *callback)
{
	ne_set_p(self, "BaseAnimatorComponent.EventCallback", callback);
}

NE_API void BaseAnimatorComponent_Destruct(void *self)
{
	ne_set_p(self, "BaseAnimatorComponent.EventCallback", NULL);
}

static void ne_anim_raise(void *self, const char *eventName)
{
	ne_anim_event_fn cb = (ne_anim_event_fn)ne_get_p(self, "BaseAnimatorComponent.EventCallback", NULL);
	if (cb)
		cb(eventName);
}

static double ne_clip_length(void *self, const char *clip)
{
	NE_KEY("AnimatorComponent.ClipLength#%s", clip);
	return ne_get_f(self, k, ne_get_f(self, "AnimatorComponent.ClipLength", NE_CLIP_MS));
}

/* The event that the game's character graph raises when the clip of a play variable ends:
   the move and result clips raise their own name, the intro, switch and end clips
   On<variable>End; NULL for the loops (idle, dances) and the other variables. */
static const char *ne_graph_end_event(const char *variable, char *buf, size_t n)
{
	static const char *own[] = { "Move_1", "Move_2", "Move_3", "Move_4", "Move_5", "Move_6", "Move_7", "Move_8", "Failure", "Success" };
	static const char *ends[] = { "Intro", "SwitchOn", "SwitchOff", "Victory", "Defeat", "Exhausted" };
	for (size_t i = 0; i < sizeof own / sizeof *own; i++)
		if (strcmp(variable, own[i]) == 0)
			return own[i];
	for (size_t i = 0; i < sizeof ends / sizeof *ends; i++)
		if (strcmp(variable, ends[i]) == 0)
		{
			snprintf(buf, n, "On%sEnd", ends[i]);
			return buf;
		}
	return NULL;
}

/* Each variable name gets its own index, in the order first asked for. */
NE_API int AnimatorComponent_GetVariableIndex(void *self, const char *variableName)
{
	NE_KEY("AnimatorComponent.VariableIndex#%s", variableName);
	long long idx = ne_get_i(self, k, -1);
	if (idx < 0)
	{
		idx = ne_get_i(self, "AnimatorComponent.VariableCount", 0);
		ne_set_i(self, "AnimatorComponent.VariableCount", idx + 1);
		ne_set_i(self, k, idx);
		snprintf(k, sizeof k, "AnimatorComponent.VariableName#%lld", idx);
		ne_set_s(self, k, variableName);
	}
	return (int)idx;
}

NE_API void AnimatorComponent_SetBoolValue(void *self, int idx, unsigned char value)
{
	NE_KEY("AnimatorComponent.BoolValue#%d", idx);
	ne_set_i(self, k, value);
	snprintf(k, sizeof k, "AnimatorComponent.ClipPlaying#%d", idx);
	ne_set_i(self, k, value != 0);
	snprintf(k, sizeof k, "AnimatorComponent.ClipTime#%d", idx);
	ne_set_f(self, k, 0);
}

NE_API void AnimatorComponent_Update_private(void *self, float dtMs)
{
	double dt = dtMs * ne_get_f(self, "AnimatorComponent.GlobalTimeScale", 1);
	int n = (int)ne_get_i(self, "AnimatorComponent.VariableCount", 0);
	for (int idx = 0; idx < n; idx++)
	{
		NE_KEY("AnimatorComponent.ClipPlaying#%d", idx);
		if (!ne_get_i(self, k, 0))
			continue;
		char name[256], buf[300];
		snprintf(k, sizeof k, "AnimatorComponent.VariableName#%d", idx);
		const char *s = ne_get_p(self, k, NULL);
		snprintf(name, sizeof name, "%s", s ? s : "");
		snprintf(k, sizeof k, "AnimatorComponent.ClipTime#%d", idx);
		double t = ne_get_f(self, k, 0) + dt;
		ne_set_f(self, k, t);
		const char *ev = ne_graph_end_event(name, buf, sizeof buf);
		if (!ev || t < ne_clip_length(self, name))
			continue;
		snprintf(k, sizeof k, "AnimatorComponent.ClipPlaying#%d", idx);
		ne_set_i(self, k, 0);
		ne_anim_raise(self, ev);
	}
}

/* Embedded clips: each clip name gets its own index, in the order first asked for; a clip that
   ends without looping raises "clipEnd". */
NE_API int EmbeddedAnimatorComponent_GetClipIndex(void *self, const char *clipName)
{
	NE_KEY("EmbeddedAnimatorComponent.ClipIndex#%s", clipName);
	long long idx = ne_get_i(self, k, -1);
	if (idx < 0)
	{
		idx = ne_get_i(self, "EmbeddedAnimatorComponent.ClipCount", 0);
		ne_set_i(self, "EmbeddedAnimatorComponent.ClipCount", idx + 1);
		ne_set_i(self, k, idx);
	}
	return (int)idx;
}

NE_API void EmbeddedAnimatorComponent_SetCurrentClip(void *self, int clip)
{
	ne_set_i(self, "EmbeddedAnimatorComponent.CurrentClip", clip);
	ne_set_f(self, "EmbeddedAnimatorComponent.ClipTime", 0);
	ne_set_i(self, "EmbeddedAnimatorComponent.ClipEnded", 0);
}

NE_API int EmbeddedAnimatorComponent_GetCurrentClip(void *self)
{
	return (int)ne_get_i(self, "EmbeddedAnimatorComponent.CurrentClip", -1);
}

NE_API void EmbeddedAnimatorComponent_Update_private(void *self, float dtMs)
{
	if (EmbeddedAnimatorComponent_GetCurrentClip(self) < 0 || ne_get_i(self, "EmbeddedAnimatorComponent.ClipEnded", 0))
		return;
	double length = ne_get_f(self, "EmbeddedAnimatorComponent.ClipLength", NE_CLIP_MS);
	double t = ne_get_f(self, "EmbeddedAnimatorComponent.ClipTime", 0) + dtMs;
	int ended = t >= length && !ne_get_i(self, "EmbeddedAnimatorComponent.Loop", 0);
	ne_set_f(self, "EmbeddedAnimatorComponent.ClipTime", t >= length && !ended ? t - length : t);
	if (!ended)
		return;
	ne_set_i(self, "EmbeddedAnimatorComponent.ClipEnded", 1);
	ne_anim_raise(self, "clipEnd");
}

/* The caller owns the returned string and frees it. */
NE_API void *AnimatorComponent_GetCurrentStates_private(void *self)
{
	(void)self;
	return calloc(1, 1);
}

NE_API void GameOptionManager_InitializeGameOption(void *self, const char *gameoptionsJson, const char *clientId)
{
	ne_set_s(self, "GameOptionManager.GameOptionsJson", gameoptionsJson);
	ne_set_s(self, "GameOptionManager.ClientId", clientId);
	ne_set_i(self, "GameOptionManager.GameOptionInitialized", 1);
}

NE_API void TrackingManager_EnableGeoLocator(void *self)
{
	ne_set_i(self, "TrackingManager.GeolocationEnabled", 1);
}

NE_API void TrackingManager_DisableGeoLocator(void *self)
{
	ne_set_i(self, "TrackingManager.GeolocationEnabled", 0);
}

NE_API void NativeBitmapData_Init(void *self, int width, int height, unsigned char transparent)
{
	ne_set_i(self, "NativeBitmapData.Width", width);
	ne_set_i(self, "NativeBitmapData.Height", height);
	ne_set_i(self, "NativeBitmapData.Transparent", transparent);
}

/* Succeeds when the file is there; no pixels are read, so the size stays 0 x 0. */
NE_API int NativeBitmapData_InitFromFile(void *self, const char *path)
{
	ne_set_s(self, "NativeBitmapData.Path", path);
	return path && access(path, R_OK) == 0;
}

NE_API void GameView_GetSize(void *self, void *ret)
{
	float size[2] = { NE_SCREEN_W, NE_SCREEN_H };
	(void)self;
	if (ret)
		memcpy(ret, size, sizeof size);
}

/* ---- materials: the parameters are numbered per material in the order first asked for (any
   name is a parameter of a material read from a file); the global ones only once added ------ */

static int ne_name_index(const void *h, const char *cls, const char *name, int create)
{
	NE_KEY("%s.Index#%s", cls, name ? name : "");
	long long idx = ne_get_i(h, k, -1);
	if (idx < 0 && create)
	{
		char count[128];
		snprintf(count, sizeof count, "%s.Count", cls);
		idx = ne_get_i(h, count, 0);
		ne_set_i(h, count, idx + 1);
		ne_set_i(h, k, idx);
	}
	return (int)idx;
}

NE_API void *Material_FromFile(const char *fileName, const char *technique)
{
	void *h = ne_new();
	ne_set_s(h, "Material.FileName", fileName);
	ne_set_s(h, "Material.CurrentTechnique", technique);
	return h;
}

NE_API void *Material_Clone(void *self, unsigned char copyParameters)
{
	(void)copyParameters;
	return Material_FromFile(ne_get_p(self, "Material.FileName", NULL), ne_get_p(self, "Material.CurrentTechnique", NULL));
}

NE_API int Material_GetParameterId(void *self, const char *name)
{
	return ne_name_index(self, "Material.Parameter", name, 1);
}

NE_API int Material_GetGlobalParameterId(const char *name)
{
	return ne_name_index(NULL, "Material.Parameter", name, 0);
}

NE_API int Material_AddGlobalParameter(const char *name, int type, int count)
{
	int id = ne_name_index(NULL, "Material.Parameter", name, 1);
	NE_KEY("Material.ParameterType#%d", id);
	ne_set_i(NULL, k, type);
	(void)count;
	return id;
}

/* ---- render targets: each keeps its size and has a color texture of that size; the screen
   is the device's ------------------------------------------------------------------------- */

static void *ne_target(int width, int height)
{
	void *h = ne_new();
	ne_set_i(h, "RenderTarget.Width", width);
	ne_set_i(h, "RenderTarget.Height", height);
	void *texture = ne_new();
	ne_set_i(texture, "Texture.Width", width);
	ne_set_i(texture, "Texture.Height", height);
	ne_set_p(h, "RenderTarget.ColorTexture", texture);
	return h;
}

NE_API void *RenderTarget_Construct(int width, int height, int pixelFormat, int depthFormat, int options)
{
	void *h = ne_target(width, height);
	ne_set_i(ne_get_p(h, "RenderTarget.ColorTexture", NULL), "Texture.Format", pixelFormat);
	(void)depthFormat;
	(void)options;
	return h;
}

NE_API void *RenderTarget_ConstructFromTarget(void *source, int face, int mipLevel, unsigned char withDepth)
{
	(void)face;
	(void)withDepth;
	return ne_target((int)ne_get_i(source, "RenderTarget.Width", 0) >> mipLevel, (int)ne_get_i(source, "RenderTarget.Height", 0) >> mipLevel);
}

NE_API void *RenderTarget_ConstructAntialiased(void *resolveTarget, int setting)
{
	(void)setting;
	return ne_target((int)ne_get_i(resolveTarget, "RenderTarget.Width", 0), (int)ne_get_i(resolveTarget, "RenderTarget.Height", 0));
}

NE_API void *RenderTarget_GetScreen(void)
{
	static void *screen;
	if (!screen)
		screen = ne_target(NE_SCREEN_W, NE_SCREEN_H);
	return screen;
}

/* ---- text: laid out without fonts; each character is half the font size wide (plus the letter
   spacing) and each line the font size high (plus the leading); a line breaks at a line feed
   and, with word wrap, where the next character would pass the box's width less its margins -- */

NE_API void Textfield_GetMetrics(ne_EditTextDefinitionData *data, ne_TextfieldMetrics *metrics)
{
	float advance = data->fontSize * 0.5f + data->letterSpacing;
	float box = data->width - data->leftMargin - data->rightMargin;
	float line = 0, widest = 0;
	int lines = metrics->text && *metrics->text ? 1 : 0;
	for (const unsigned short *c = metrics->text; c && *c; c++)
	{
		if (*c == '\n' || (data->wordWrap && box > 0 && line > 0 && line + advance > box))
		{
			lines++;
			widest = line > widest ? line : widest;
			line = 0;
			if (*c == '\n')
				continue;
		}
		line += advance;
	}
	widest = line > widest ? line : widest;
	metrics->width = (int)(widest + 0.5f);
	metrics->height = (int)(lines * (data->fontSize + data->leading) + 0.5f);
	metrics->lineCount = lines;
}

/* ---- the device's language: the host's locale as the OS names it (LC_ALL, else LANG:
   "fr_FR.UTF-8" gives "fr-FR"; none gives "") -------------------------------------------------- */

NE_API void *LocalizationComponent_GetDeviceLanguageName(void *self)
{
	const char *locale = getenv("LC_ALL");
	if (!locale || !*locale)
		locale = getenv("LANG");
	char name[64];
	snprintf(name, sizeof name, "%s", locale ? locale : "");
	name[strcspn(name, ".@")] = 0;
	for (char *c = name; *c; c++)
		*c = *c == '_' ? '-' : *c;
	ne_set_s(self, "LocalizationComponent.DeviceLanguageName", name);
	return ne_get_p(self, "LocalizationComponent.DeviceLanguageName", NULL);
}

/* ---- SWF files: read as the format lays them out, but only what the timelines need: the frame
   rate, the sprites (DefineSprite) and, per frame of each timeline (the root timeline is
   character 0, in the slot after the sprites), the objects placed (PlaceObject2 with a character)
   and removed (RemoveObject2) and the frame's label (FrameLabel). Shapes, texts, bitmaps, matrices, colours and names are not read:
   objects are placed unnamed at the origin, unscaled. Uncompressed files (FWS) only. --------- */

/* PlaylistData of the managed side. */
typedef struct
{
	int eventType, characterID, depth, clipDepth;
	float matrix[16];
	float colorTransform[8];
	int blendMode;
	const char *name;
	int filterCount, filterIndex;
} ne_PlaylistData;

static void ne_swf_timeline(void *self, int id, const unsigned char *p, const unsigned char *end)
{
	int frame = 0, events = 0;
	char k[96];
	while (p + 2 <= end)
	{
		int code = (p[0] | p[1] << 8) >> 6;
		size_t len = (p[0] | p[1] << 8) & 0x3f;
		p += 2;
		if (len == 0x3f && p + 4 <= end)
		{
			len = p[0] | p[1] << 8 | p[2] << 16 | (size_t)p[3] << 24;
			p += 4;
		}
		if (code == 0 || p + len > end)
			break;
		if (code == 1) /* ShowFrame */
		{
			snprintf(k, sizeof k, "SWFFile.PlaylistEventCount#%d#%d", id, frame++);
			ne_set_i(self, k, events);
			events = 0;
		}
		else if (code == 39 && len >= 4) /* DefineSprite: id, frame count, its own tags */
		{
			int count = (int)ne_get_i(self, "SWFFile.CharactersCount", 0);
			snprintf(k, sizeof k, "SWFFile.CharacterId#%d", count);
			ne_set_i(self, k, p[0] | p[1] << 8);
			ne_set_i(self, "SWFFile.CharactersCount", count + 1);
			ne_swf_timeline(self, p[0] | p[1] << 8, p + 4, p + len);
		}
		else if (code == 43 && len >= 1) /* FrameLabel: the frame's name */
		{
			snprintf(k, sizeof k, "SWFFile.FrameLabelCount#%d", id);
			int labels = (int)ne_get_i(self, k, 0);
			ne_set_i(self, k, labels + 1);
			snprintf(k, sizeof k, "SWFFile.FrameLabel#%d#%d", id, labels);
			ne_put(self, k, p, len);
			snprintf(k, sizeof k, "SWFFile.FrameLabelFrame#%d#%d", id, labels);
			ne_set_i(self, k, frame);
		}
		else if ((code == 26 && len >= 5 && (p[0] & 0x03) == 0x02) || (code == 28 && len >= 2))
		{
			ne_PlaylistData e;
			memset(&e, 0, sizeof e);
			e.matrix[0] = e.matrix[5] = e.matrix[10] = e.matrix[15] = 1;
			e.colorTransform[0] = e.colorTransform[2] = e.colorTransform[4] = e.colorTransform[6] = 1;
			if (code == 26) /* PlaceObject2 of a new character: flags, depth, character */
			{
				e.depth = p[1] | p[2] << 8;
				e.characterID = p[3] | p[4] << 8;
			}
			else /* RemoveObject2: depth */
			{
				e.eventType = 2;
				e.depth = p[0] | p[1] << 8;
			}
			snprintf(k, sizeof k, "SWFFile.PlaylistEvent#%d#%d#%d", id, frame, events++);
			ne_put(self, k, &e, sizeof e);
		}
		p += len;
	}
	snprintf(k, sizeof k, "SWFFile.FrameCount#%d", id);
	ne_set_i(self, k, frame);
}

NE_API void SWFFile_load(void *self, const char *fname)
{
	FILE *f = fopen(fname, "rb");
	if (!f)
		return;
	unsigned char *b = malloc(1 << 20);
	size_t n = fread(b, 1, 1 << 20, f);
	fclose(f);
	/* After signature, version and length, the stage's rectangle: 5 bits of field width, then
	   four fields of that width; then the frame rate (8.8 fixed), the frame count and the tags. */
	size_t at = n > 8 ? 8 + (5 + 4 * (b[8] >> 3) + 7) / 8 : 0;
	if (at && at + 4 <= n && memcmp(b, "FWS", 3) == 0)
	{
		ne_set_i(self, "SWFFile.FPS", b[at + 1]);
		ne_set_i(self, "SWFFile.RootTimeline", 1);
		ne_swf_timeline(self, 0, b + at + 4, b + n);
	}
	free(b);
}

NE_API void SWFFile_getCharacterIds(void *self, void *ids)
{
	int count = (int)ne_get_i(self, "SWFFile.CharactersCount", 0);
	for (int i = 0; i < count; i++)
	{
		NE_KEY("SWFFile.CharacterId#%d", i);
		((int *)ids)[i] = (int)ne_get_i(self, k, 0);
	}
	((int *)ids)[count] = 0;
}

/* The sprites and the root timeline are animations (ANIM_DEF). */
NE_API void SWFFile_getCharacterTypes(void *self, void *types)
{
	int count = (int)ne_get_i(self, "SWFFile.CharactersCount", 0);
	for (int i = 0; i < count; i++)
		((int *)types)[i] = 1;
	((int *)types)[count] = ne_get_i(self, "SWFFile.RootTimeline", 0) ? 1 : 0;
}

/* The timeline's label number `label`, as the managed FrameLabel: its frame, then its name. */
NE_API void SWFFile_getFrameLabel(void *self, int id, int label, void *out)
{
	struct { int frame; const char *label; } *l = out;
	NE_KEY("SWFFile.FrameLabelFrame#%d#%d", id, label);
	l->frame = (int)ne_get_i(self, k, 0);
	snprintf(k, sizeof k, "SWFFile.FrameLabel#%d#%d", id, label);
	l->label = ne_get_p(self, k, (void *)"");
}

NE_API int SWFFile_getPlaylistEventCount(void *self, int id, int frame)
{
	NE_KEY("SWFFile.PlaylistEventCount#%d#%d", id, frame);
	return (int)ne_get_i(self, k, 0);
}

NE_API unsigned char SWFFile_getPlaylistEvent(void *self, int id, int frame, int eventNo, void *swf)
{
	NE_KEY("SWFFile.PlaylistEvent#%d#%d#%d", id, frame, eventNo);
	return (unsigned char)ne_take(self, k, swf, sizeof(ne_PlaylistData));
}
