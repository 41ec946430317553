using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Ixtarex.Aspects;
using Ixtarex.Aspects.NativeReferences;
using Ixtarex.Engine.Math;
using Ixtarex.Sequences;

namespace Ixtarex.Engine
{
  /// <summary>
  /// Camera component helps in the process of showing a small world
  /// of computer graphics on a big area, the screen window. By means
  /// of projection, using the camera, the 3D objects are drawn at
  /// the appropriate screen position at the appropriate screen
  /// size. With these camera, it becomes possible to emulate first
  /// person (FPS) or third person matrix chasing the object on
  /// screen.
  /// </summary>
  [Component("Graphics/Camera", false)]
  [KeepInHeadlessMode(false)]
  [Scriptable()]
  public class CameraComponent : SceneNodeComponent, Ixtarex.Aspects.IFastAccess
  {
    private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
    
    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern System.IntPtr CameraComponent_Construct();

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern System.IntPtr CameraComponent_GetRenderCameraSceneNode_private(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_OnBeforeRender_private(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_RecalculateMatrices(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_SetNear_private(System.IntPtr self, float value);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern float CameraComponent_GetNear_private(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_SetFar_private(System.IntPtr self, float value);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern float CameraComponent_GetFar_private(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern float CameraComponent_GetAspectRatio(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_SetAspectRatio(System.IntPtr self, float value);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_SetFOVMode(System.IntPtr self, FOVModeType value);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern FOVModeType CameraComponent_GetFOVMode(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_SetFOV_private(System.IntPtr self, float value);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern float CameraComponent_GetFOV_private(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_SetClear(System.IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool CameraComponent_GetClear(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_SetClearColor(System.IntPtr self, System.IntPtr value);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_GetClearColor(System.IntPtr self, System.IntPtr ret);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_SetIsOrthogonal(System.IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool CameraComponent_GetIsOrthogonal(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_SetMagnification_private(System.IntPtr self, float value);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern float CameraComponent_GetMagnification_private(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern Ixtarex.Engine.Math.Matrix4 CameraComponent_GetProjection(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern Ixtarex.Engine.Math.Matrix4 CameraComponent_GetView(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern Ixtarex.Engine.Math.Matrix4 CameraComponent_GetViewProjection(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern Ixtarex.Engine.Math.Matrix4 CameraComponent_GetViewProjectionInverse(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern Ixtarex.Engine.Math.Matrix4 CameraComponent_GetProjectionInverse(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_WorldToScreen(System.IntPtr self, System.IntPtr worldPosition, System.IntPtr screenSize, System.IntPtr ret);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_WorldToScreenRatio(System.IntPtr self, System.IntPtr worldPosition, System.IntPtr ret);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_WorldToView(System.IntPtr self, System.IntPtr worldPosition, System.IntPtr ret);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_ViewToWorld(System.IntPtr self, System.IntPtr viewPosition, System.IntPtr ret);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool CameraComponent_WorldToScreen0(System.IntPtr self, System.IntPtr worldPosition, System.IntPtr screenSize, System.IntPtr screenPos);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool CameraComponent_WorldToScreenRatio0(System.IntPtr self, System.IntPtr worldPosition, System.IntPtr screenPos);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_GetRightVector(System.IntPtr self, System.IntPtr ret);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_GetUpVector(System.IntPtr self, System.IntPtr ret);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_GetFrontVector(System.IntPtr self, System.IntPtr ret);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_WorldToScreenRatio1(System.IntPtr self, System.IntPtr worldPosition, System.IntPtr screenDisplacement, System.IntPtr ret);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern float CameraComponent_GetFrustumWidth(System.IntPtr self, System.IntPtr pos);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool CameraComponent_IsInFrustumCone(System.IntPtr self, System.IntPtr point);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_BeginFirstPersonView(System.IntPtr self, float fov);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_EndFirstPersonView(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_BeginIsometricView(System.IntPtr self, float width, float height);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_EndIsometricView(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_GetProjectionOffset_private(System.IntPtr self, System.IntPtr ret);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_SetProjectionOffset_private(System.IntPtr self, System.IntPtr value);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern System.IntPtr CameraComponent_GetFrustumCoord_private(System.IntPtr self);

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CameraComponent_ApplyTransform(System.IntPtr self, CameraTransformBit transformBits);

    /// <summary>
    /// IntPtr.Zero means no existing scene node is wrapped.
    /// </summary>
    public CameraComponent()
      : this(IntPtr.Zero)
    {
    }

    public CameraComponent(System.IntPtr sceneNode)
      : base(sceneNode)
    {
    }

    public System.IntPtr RenderCameraSceneNode
    {
      get
      {
        return this.GetRenderCameraSceneNode_private();
      }
    }

    /// <summary>
    /// Automatically called when a component gets created
    /// </summary>
    protected override void OnCreate()
    {
      base.OnCreate();
    }

    /// <summary>
    /// Called when the component gets activated, makes the camera
    /// the world's main camera if there is none yet
    /// </summary>
    public override void OnActivate()
    {
      base.OnActivate();
      // Editor-only cameras never claim the main slot. The first eligible camera to activate wins,
      // and later ones leave the existing main camera alone.
      if (!this.IsEditorOnly() && this.World.MainCamera == null)
        this.World.MainCamera = this;
    }

    /// <summary>
    /// Called when the component is set to inactive, turns
    /// inactive
    /// </summary>
    public override void OnDeactivate()
    {
      base.OnDeactivate();
      // The slot is cleared only if this camera holds it. Deactivating a secondary camera
      // therefore leaves the current main camera in place.
      if (this.World.MainCamera != this)
        return;
      this.World.MainCamera = null;
    }

    public override void OnBeforeRender(RenderInfo renderInfo)
    {
      // The RenderInfo is not forwarded; the native side prepares the camera from its own state.
      this.OnBeforeRender_private();
    }

    /// <summary>
    /// Move the camera around. Distance parameters are in
    /// meters. The (0,1,0) is taken as the "up" direction
    /// </summary>
    public void Move(float right, float up, float forward, bool lockPlane = false)
    {
      Ixtarex.Engine.Math.Quaternion q = this.GameObject.WorldRotation;
      if (lockPlane)
        q = Ixtarex.Engine.Math.Quaternion.FromToRotation(q * Vector3.Up, Vector3.Up) * q;
      // The offsets are given in the camera's axes and rotated into world directions. For example,
      // forward = 1 moves one meter along the camera's front.
      Vector3 offset = q * (Vector3.Right * right + Vector3.Up * up + Vector3.Front * forward);
      this.GameObject.LocalPosition += offset;
    }

    /// <summary>
    /// Set up the object's rotation based on polar rotations,
    /// ignorying current roll angle. The two angles are taken as
    /// local to the camera, therefore you may use this as mouse
    /// movement in a FPS. The resulting camera will have the same
    /// orientation as a sequence of two rotations about Y (yaw)
    /// and X (pitch) through X and Y, respectively, starting with
    /// the view direction aligned with Z and its local up aligned
    /// with Y.
    /// </summary>
    public void SetYawPitch(Angle yaw, Angle pitch)
    {
      this.GameObject.LocalRotation = Ixtarex.Engine.Math.Quaternion.FromYawPitch(yaw, pitch);
    }

    /// <summary>
    /// Orbit around a point, varying the angle.
    /// </summary>
    public void Orbit(Vector3 aroundPoint, Angle yaw, Angle pitch, Angle maxPitch)
    {
      Vector3 offset = this.GameObject.WorldPosition - aroundPoint;
      // The orbit radius is kept. Only the two angles change, so the camera stays at the same
      // distance from aroundPoint.
      float radius = offset.Length;
      // This is the azimuth in the XZ plane, measured from +X toward +Z.
      Angle azimuth = GameMath.Atan2(offset.Z, offset.X);
      float horizontalLength = GameMath.Sqrt(offset.X * offset.X + offset.Z * offset.Z);
      // This is the elevation above the XZ plane. It uses the horizontal length so the result
      // stays in [-90°, 90°].
      Angle elevation = GameMath.Atan2(offset.Y, horizontalLength);
      Angle newAzimuth = azimuth + yaw;
      Angle newElevation = elevation + pitch;
      Angle wrappedElevation = (newElevation + Angle.FromRadians((float) System.Math.PI)).Normalize(AngleNormalizeMode.ZeroTwoPi) + Angle.FromRadians(-(float) System.Math.PI);
      Angle clampedElevation = wrappedElevation.Clamp(-maxPitch, maxPitch);
      // These lines convert back from spherical coordinates. Y carries the sine of the pitch, and
      // X and Z share its cosine.
      float x = GameMath.Cos(newAzimuth) * GameMath.Cos(clampedElevation);
      float z = GameMath.Sin(newAzimuth) * GameMath.Cos(clampedElevation);
      float y = GameMath.Sin(clampedElevation);
      this.GameObject.WorldPosition = aroundPoint + new Vector3(x, y, z) * radius;
    }

    /// <summary>
    /// </summary>
    /// <returns>
    /// Returns the horizontal field of view angle, you can select
    /// the FOV-mode to vertical by setting FOVMode
    /// </returns>
    public Angle FOV
    {
      get
      {
        // The native side stores the FOV in radians, and this property wraps it as an Angle.
        return Angle.FromRadians(this.FOV_private);
      }
      set
      {
        this.FOV_private = value.Radians;
      }
    }

    /// <summary>
    /// Rotates the object to face some point in space
    /// </summary>
    /// <param name="point">The point in space</param>
    /// <param name="up">Up vector taken to belong to GameObject, specified in world space</param>
    public void LookAt(Vector3 point, Vector3 up)
    {
      // The direction is normalized before it is passed on. If point equals the camera position,
      // the direction has zero length.
      this.GameObject.WorldRotation = Ixtarex.Engine.Math.Quaternion.LookRotation((point - this.GameObject.WorldPosition).GetNormalized(), up);
    }

    /// <summary>
    /// Checks wether a point is or not in the frustum cone of the
    /// camera
    /// </summary>
    /// <param name="point">Point in world space</param>
    /// <returns>True if inside</returns>
    public bool IsInFrustum(Vector3 point)
    {
      // The point is measured relative to the camera's world position, and its angles are taken
      // around the camera's own Up and Right axes. This makes the test independent of where the
      // camera sits and how it is rotated.
      Vector3 toPoint = point - this.GameObject.WorldPosition;
      Vector3 axis = this.GameObject.Front;
      Angle horizontalAngle = Vector3.AngleAroundAxis(toPoint, axis, this.GameObject.Up);
      Angle verticalAngle = Vector3.AngleAroundAxis(toPoint, axis, this.GameObject.Right);
      Angle halfVerticalFov = this.VerticalFov / 2f;
      Angle halfHorizontalFov = this.HorizontalFov / 2f;
      // The bounds are strict, so a point exactly on a frustum edge counts as outside. Near and
      // Far are not checked here; only the angular cone is tested.
      if (horizontalAngle < halfHorizontalFov && horizontalAngle > -halfHorizontalFov)
        return verticalAngle < halfVerticalFov && verticalAngle > -halfVerticalFov;
      return false;
    }

    /// <summary>
    /// </summary>
    /// <returns>The near clipping plane position (meters)</returns>
    public float Near
    {
      get
      {
        return this.Near_private;
      }
      set
      {
        this.Near_private = value;
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>The far clipping plane position (meters)</returns>
    public float Far
    {
      get
      {
        return this.Far_private;
      }
      set
      {
        this.Far_private = value;
      }
    }

    /// <summary>Gets the vertical field of view angle</summary>
    public Angle VerticalFov
    {
      get
      {
        // FOV holds whichever axis FOVMode names, so the other axis is derived from AspectRatio.
        // Changing FOVMode reinterprets the stored angle instead of converting it.
        if (this.FOVMode != FOVModeType.Vertical)
          return CameraComponent.FovHtoFovV(this.FOV, this.AspectRatio);
        return this.FOV;
      }
    }

    /// <summary>Gets the horizontal field of view angle</summary>
    public Angle HorizontalFov
    {
      get
      {
        if (this.FOVMode != FOVModeType.Horizontal)
          return CameraComponent.FovVtoFovH(this.FOV, this.AspectRatio);
        return this.FOV;
      }
    }

    /// <summary>
    /// This converts a horizontal FOV to a vertical one through the tangent of the half-angles. For
    /// example, 90° at an aspect of 16/9 gives tan 45° / 1.778 = 0.5625, atan = 29.36°, ×2 = 58.7°.
    /// </summary>
    private static Angle FovHtoFovV(Angle fovx, float aspectRatio)
    {
      return 2f * GameMath.Atan(GameMath.Tan(fovx / 2f) / aspectRatio);
    }

    /// <summary>
    /// This is the inverse of FovHtoFovV. For example, 60° at an aspect of 1.5 gives 1.5 × tan 30°
    /// = 0.866, atan = 40.9°, ×2 = 81.8°.
    /// </summary>
    private static Angle FovVtoFovH(Angle fovy, float aspectRatio)
    {
      return 2f * GameMath.Atan(aspectRatio * GameMath.Tan(fovy / 2f));
    }

    /// <summary>
    /// The focal plane magnfication factor to be used on
    /// orthogonal cameras
    /// </summary>
    public float Magnification
    {
      get
      {
        return this.Magnification_private;
      }
      set
      {
        this.Magnification_private = value;
      }
    }

    /// <summary>
    /// Transforms point in world coordinates to 2D screen
    /// coordinates taken in [0,1]x[0,1]
    /// </summary>
    /// <param name="screenPos">The screen position</param>
    public unsafe bool WorldToScreenRatio(Vector3 worldPosition, out Vector3 screenPos)
    {
      Vector3 ratio = Vector3.Zero;
      // The local starts at zero, so screenPos has a defined value whatever the native side
      // writes. The return value tells whether the projection succeeded.
      bool projected = this.WorldToScreenRatio(worldPosition, (System.IntPtr) (void*) &ratio);
      screenPos = ratio;
      return projected;
    }

    /// <summary>
    /// Gets the camera's frustum projected into space (3D).
    /// </summary>
    public Vector3[] FrustumCoord
    {
      get
      {
        // The native side returns 8 Vector3 values packed back to back. Each one is read at an
        // offset of its marshalled size times its index. The buffer belongs to the native object
        // and is copied out here.
        int vectorSize = Marshal.SizeOf(typeof (Vector3));
        System.IntPtr frustumCoordPrivate = this.GetFrustumCoord_private();
        Vector3[] corners = new Vector3[8];
        for (int index = 0; index < 8; ++index)
        {
          System.IntPtr pDest = frustumCoordPrivate + vectorSize * index;
          corners[index] = (Vector3) Marshal.PtrToStructure(pDest, typeof (Vector3));
        }
        // The native corners are in camera space. Each one is rotated and moved by the camera's
        // world transform, so the corners are returned in world space.
        for (int index = 0; index < 8; ++index)
          corners[index] = this.GameObject.WorldPosition + this.GameObject.RotateObjectToWorld(corners[index]);
        return corners;
      }
    }

    /// <summary>Set off center projection offset in meters</summary>
    public void SetProjectionOffset(Vector2 offset)
    {
      this.ProjectionOffset_private = offset;
    }

    /// <summary>Whether or not the camera is the main camera</summary>
    /// <returns>True if main_camera, otherwise false</returns>
    public bool Main
    {
      get
      {
        if (this.World != null)
          return this.World.MainCamera == this;
        return false;
      }
      set
      {
        // Setting false is ignored. A camera stops being main only when another camera takes the
        // slot or when it deactivates. Without a World, both get and set do nothing.
        if (!value || this.World == null)
          return;
        this.World.MainCamera = this;
      }
    }

    /// <summary>
    /// Screen ray-casting. Computes a ray along the direction of
    /// the mouse position in world coordinates. screenSize==0
    /// returns [Vector3::Front, Vector3::Front*Far])
    /// </summary>
    public Line3 ScreenToWorld(Vector2 screenPosition, Vector2 screenSize)
    {
      // The division is component-wise. For example, (960, 540) / (1920, 1080) = (0.5, 0.5), the
      // screen centre.
      return this.ScreenRatioToWorld(screenPosition / screenSize);
    }

    /// <summary>
    /// Screen ray-casting. Computes a ray along the direction of
    /// the mouse position in world coordinates. screenRatio==0
    /// returns [Vector3::Front, Vector3::Front*Far])
    /// </summary>
    public Line3 ScreenRatioToWorld(Vector2 screenRatio)
    {
      if (!this.IsOrthogonal)
      {
        // These are the half-extents of the view window at a depth of 1 in front of the camera.
        // For example, a 90° horizontal FOV gives tan 45° = 1.
        Vector2 halfExtents = new Vector2(GameMath.Tan(this.HorizontalFov * 0.5f), GameMath.Tan(this.VerticalFov * 0.5f));
        // The horizontal ratio runs 0 to 1 from left to right, and the vertical ratio runs 0 to 1
        // from top to bottom. That is why the Y lerp goes from +tan to -tan. A ratio of (0.5, 0.5)
        // gives zero offsets, so the ray points straight along Front.
        Vector3 rightOffset = Vector3.Right * GameMath.Lerp(-halfExtents.X, halfExtents.X, screenRatio.X);
        Vector3 upOffset = Vector3.Up * GameMath.Lerp(halfExtents.Y, -halfExtents.Y, screenRatio.Y);
        // The front component is kept at exactly 1 and the vector is not normalized. Because of
        // that, multiplying by Near or Far puts the ray ends on the near and far planes measured
        // along the view axis, not at a Near or Far distance along the ray. Normalizing it would
        // pull the corner rays short of the planes.
        Vector3 localDirection = rightOffset + upOffset + Vector3.Front;
        Vector3 direction = this.GameObject.RotateObjectToWorld(localDirection);
        Vector3 worldPosition = this.GameObject.WorldPosition;
        Vector3 end = worldPosition + direction * this.Far;
        return new Line3(worldPosition + direction * this.Near, end);
      }
      // In orthogonal mode, Magnification is half the view height and AspectRatio × Magnification
      // is half the width. For example, a ratio of (1, 0) maps to (AspectRatio × Magnification,
      // Magnification), the top-right corner. All rays are parallel to Front, and only the start
      // point moves.
      Vector3 planeOffset = new Vector3((screenRatio.X - 0.5f) * 2f * this.AspectRatio * this.Magnification, (-screenRatio.Y + 0.5f) * 2f * this.Magnification, 0.0f);
      Vector3 localNear = planeOffset + Vector3.Front * this.Near;
      Vector3 localFar = planeOffset + Vector3.Front * this.Far;
      // The offsets are rotated into world space before the camera position is added, so the ray
      // follows the camera's orientation. Only rotation is applied here, not scale.
      Vector3 rotatedNear = this.GameObject.RotateObjectToWorld(localNear);
      Vector3 rotatedFar = this.GameObject.RotateObjectToWorld(localFar);
      Vector3 cameraPosition = this.GameObject.WorldPosition;
      Vector3 farPoint = cameraPosition + rotatedFar;
      Vector3 p1 = farPoint;
      return new Line3(cameraPosition + rotatedNear, p1);
    }

    protected override void ConstructNative()
    {
      // The native camera is created here and handed to InitSelf together with a true flag.
      this.InitSelf(CameraComponent.CameraComponent_Construct(), true);
    }

    /// <summary>Render camera</summary>
    protected System.IntPtr GetRenderCameraSceneNode_private()
    {
      return CameraComponent.CameraComponent_GetRenderCameraSceneNode_private(((INativeReference) this).Self);
    }

    /// <summary>Render camera</summary>
    protected void OnBeforeRender_private()
    {
      CameraComponent.CameraComponent_OnBeforeRender_private(((INativeReference) this).Self);
    }

    /// <summary>Force recalculation of projection matrices</summary>
    public void RecalculateMatrices()
    {
      CameraComponent.CameraComponent_RecalculateMatrices(((INativeReference) this).Self);
    }

    public unsafe Vector2 WorldToScreen(Vector3 worldPosition, Vector2 screenSize)
    {
      Vector2 result = default (Vector2);
      // Taking the address of parameters and locals needs no pinning because they live on the
      // stack. The pointers are only valid for the duration of this call.
      CameraComponent.CameraComponent_WorldToScreen(((INativeReference) this).Self, (System.IntPtr) (void*) &worldPosition, (System.IntPtr) (void*) &screenSize, (System.IntPtr) (void*) &result);
      return result;
    }

    public unsafe Vector2 WorldToScreenRatio(Vector3 worldPosition)
    {
      Vector2 result = default (Vector2);
      CameraComponent.CameraComponent_WorldToScreenRatio(((INativeReference) this).Self, (System.IntPtr) (void*) &worldPosition, (System.IntPtr) (void*) &result);
      return result;
    }

    /// <summary>
    /// Transforms point in world coordinates to vector in view
    /// coordinates, perspective divide not done
    /// </summary>
    /// <param name="worldPosition">Point in world coordinates</param>
    /// <returns>
    /// Position in view coordinate system (3D). x = [-1, 1], y =
    /// [-1, 1]
    /// </returns>
    public unsafe Vector3 WorldToView(Vector3 worldPosition)
    {
      Vector3 result = default (Vector3);
      CameraComponent.CameraComponent_WorldToView(((INativeReference) this).Self, (System.IntPtr) (void*) &worldPosition, (System.IntPtr) (void*) &result);
      return result;
    }

    /// <summary>
    /// Transforms point in view coordinates to vector in world
    /// coordinates, perspective divide not done
    /// </summary>
    /// <param name="viewPosition">Point in view coordinates</param>
    /// <returns>
    /// Position in world coordinate system (3D). x = [-1, 1], y =
    /// [-1, 1]
    /// </returns>
    public unsafe Vector3 ViewToWorld(Vector3 viewPosition)
    {
      Vector3 result = default (Vector3);
      CameraComponent.CameraComponent_ViewToWorld(((INativeReference) this).Self, (System.IntPtr) (void*) &viewPosition, (System.IntPtr) (void*) &result);
      return result;
    }

    /// <summary>
    /// screenPos is written by native code and must point to memory the size of a Vector2 that the
    /// caller keeps alive for the call.
    /// </summary>
    public unsafe bool WorldToScreen(Vector3 worldPosition, Vector2 screenSize, System.IntPtr screenPos)
    {
      return CameraComponent.CameraComponent_WorldToScreen0(((INativeReference) this).Self, (System.IntPtr) (byte*) &worldPosition, (System.IntPtr) (void*) &screenSize, screenPos);
    }

    public unsafe bool WorldToScreenRatio(Vector3 worldPosition, System.IntPtr screenPos)
    {
      return CameraComponent.CameraComponent_WorldToScreenRatio0(((INativeReference) this).Self, (System.IntPtr) (byte*) &worldPosition, screenPos);
    }

    public unsafe Vector2 WorldToScreenRatio(Vector3 worldPosition, Vector2 screenDisplacement)
    {
      Vector2 result = default (Vector2);
      CameraComponent.CameraComponent_WorldToScreenRatio1(((INativeReference) this).Self, (System.IntPtr) (void*) &worldPosition, (System.IntPtr) (void*) &screenDisplacement, (System.IntPtr) (void*) &result);
      return result;
    }

    /// <summary>
    /// Returns the frustum width at the specified position
    /// (perpendicular to the FrontDirection). Pos must be greater
    /// or equal to the near plane distance.
    /// </summary>
    public unsafe float GetFrustumWidth(Vector3 pos)
    {
      return CameraComponent.CameraComponent_GetFrustumWidth(((INativeReference) this).Self, (System.IntPtr) (byte*) &pos);
    }

    /// <summary>
    /// Returns true if a point is inside the angular field of view
    /// </summary>
    public unsafe bool IsInFrustumCone(Vector3 point)
    {
      return CameraComponent.CameraComponent_IsInFrustumCone(((INativeReference) this).Self, (System.IntPtr) (byte*) &point);
    }

    /// <summary>
    /// Provides a quick mechanism, let the camera aim a point in
    /// FPS mode. FirstPersonView + FirstPersonView
    /// </summary>
    public void BeginFirstPersonView(float fov)
    {
      CameraComponent.CameraComponent_BeginFirstPersonView(((INativeReference) this).Self, fov);
    }

    /// <summary>end first person view fix</summary>
    public void EndFirstPersonView()
    {
      CameraComponent.CameraComponent_EndFirstPersonView(((INativeReference) this).Self);
    }

    /// <summary>
    /// Provides a quick mechanism, let the camera aim a point in
    /// Isometric mode. IsometricView + IsometricView
    /// </summary>
    public void BeginIsometricView(float width, float height)
    {
      CameraComponent.CameraComponent_BeginIsometricView(((INativeReference) this).Self, width, height);
    }

    /// <summary>end isometric view fix</summary>
    public void EndIsometricView()
    {
      CameraComponent.CameraComponent_EndIsometricView(((INativeReference) this).Self);
    }

    /// <summary>Frustum coordinates retreieved in camera space</summary>
    protected System.IntPtr GetFrustumCoord_private()
    {
      return CameraComponent.CameraComponent_GetFrustumCoord_private(((INativeReference) this).Self);
    }

    /// <summary>
    /// Intended for internal use. If transform flag is on, it will
    /// set projection/view matrix using the camera's component
    /// info.
    /// </summary>
    public void ApplyTransform(CameraComponent.CameraTransformBit transformBits)
    {
      CameraComponent.CameraComponent_ApplyTransform(((INativeReference) this).Self, transformBits);
    }

    /// <summary>
    /// </summary>
    /// <returns>The near clipping plane position (meters)</returns>
    protected float Near_private
    {
      get
      {
        return CameraComponent.CameraComponent_GetNear_private(((INativeReference) this).Self);
      }
      set
      {
        CameraComponent.CameraComponent_SetNear_private(((INativeReference) this).Self, value);
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>The far clipping plane position (meters)</returns>
    protected float Far_private
    {
      get
      {
        return CameraComponent.CameraComponent_GetFar_private(((INativeReference) this).Self);
      }
      set
      {
        CameraComponent.CameraComponent_SetFar_private(((INativeReference) this).Self, value);
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>
    /// The width/height aspect ratio of the camera frustum.
    /// </returns>
    public float AspectRatio
    {
      get
      {
        return CameraComponent.CameraComponent_GetAspectRatio(((INativeReference) this).Self);
      }
      set
      {
        CameraComponent.CameraComponent_SetAspectRatio(((INativeReference) this).Self, value);
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>The FOV mode.</returns>
    public CameraComponent.FOVModeType FOVMode
    {
      get
      {
        return CameraComponent.CameraComponent_GetFOVMode(((INativeReference) this).Self);
      }
      set
      {
        CameraComponent.CameraComponent_SetFOVMode(((INativeReference) this).Self, value);
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>
    /// Returns the horizontal field of view angle, you can select
    /// the FOV-mode to vertical by setting FOVMode
    /// </returns>
    protected float FOV_private
    {
      get
      {
        return CameraComponent.CameraComponent_GetFOV_private(((INativeReference) this).Self);
      }
      set
      {
        CameraComponent.CameraComponent_SetFOV_private(((INativeReference) this).Self, value);
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>True if the camera clears the screen, false otherwise</returns>
    public bool Clear
    {
      get
      {
        return CameraComponent.CameraComponent_GetClear(((INativeReference) this).Self);
      }
      set
      {
        CameraComponent.CameraComponent_SetClear(((INativeReference) this).Self, value);
      }
    }

    public unsafe Color ClearColor
    {
      get
      {
        Color result = default (Color);
        CameraComponent.CameraComponent_GetClearColor(((INativeReference) this).Self, (System.IntPtr) (void*) &result);
        return result;
      }
      set
      {
        // The address of the setter's value parameter is passed, and it is valid only during the
        // call.
        CameraComponent.CameraComponent_SetClearColor(((INativeReference) this).Self, (System.IntPtr) (void*) &value);
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>True if the camera is orthogonal</returns>
    public bool IsOrthogonal
    {
      get
      {
        return CameraComponent.CameraComponent_GetIsOrthogonal(((INativeReference) this).Self);
      }
      set
      {
        CameraComponent.CameraComponent_SetIsOrthogonal(((INativeReference) this).Self, value);
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>the magnification factor on an orthogonal context</returns>
    protected float Magnification_private
    {
      get
      {
        return CameraComponent.CameraComponent_GetMagnification_private(((INativeReference) this).Self);
      }
      set
      {
        CameraComponent.CameraComponent_SetMagnification_private(((INativeReference) this).Self, value);
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>Returns the camera's projection matrix</returns>
    public Ixtarex.Engine.Math.Matrix4 Projection
    {
      get
      {
        return CameraComponent.CameraComponent_GetProjection(((INativeReference) this).Self);
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>Returns the camera's view matrix</returns>
    public Ixtarex.Engine.Math.Matrix4 View
    {
      get
      {
        return CameraComponent.CameraComponent_GetView(((INativeReference) this).Self);
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>Returns the camera's view-projection matrix</returns>
    public Ixtarex.Engine.Math.Matrix4 ViewProjection
    {
      get
      {
        return CameraComponent.CameraComponent_GetViewProjection(((INativeReference) this).Self);
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>Returns the camera's inverse view-projection matrix</returns>
    public Ixtarex.Engine.Math.Matrix4 ViewProjectionInverse
    {
      get
      {
        return CameraComponent.CameraComponent_GetViewProjectionInverse(((INativeReference) this).Self);
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>Returns the camera's inverse projection matrix</returns>
    public Ixtarex.Engine.Math.Matrix4 ProjectionInverse
    {
      get
      {
        return CameraComponent.CameraComponent_GetProjectionInverse(((INativeReference) this).Self);
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>Returns the camera's displacement to the right</returns>
    public unsafe Vector3 RightVector
    {
      get
      {
        Vector3 result = default (Vector3);
        CameraComponent.CameraComponent_GetRightVector(((INativeReference) this).Self, (System.IntPtr) (void*) &result);
        return result;
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>Returns the camera's displacement upwards</returns>
    public unsafe Vector3 UpVector
    {
      get
      {
        Vector3 result = default (Vector3);
        CameraComponent.CameraComponent_GetUpVector(((INativeReference) this).Self, (System.IntPtr) (void*) &result);
        return result;
      }
    }

    /// <summary>
    /// </summary>
    /// <returns>
    /// Returns the camera's displacement along front direction
    /// </returns>
    public unsafe Vector3 FrontVector
    {
      get
      {
        Vector3 result = default (Vector3);
        CameraComponent.CameraComponent_GetFrontVector(((INativeReference) this).Self, (System.IntPtr) (void*) &result);
        return result;
      }
    }

    /// <summary>Off center projection offset in meters</summary>
    protected unsafe Vector2 ProjectionOffset_private
    {
      get
      {
        Vector2 result = default (Vector2);
        CameraComponent.CameraComponent_GetProjectionOffset_private(((INativeReference) this).Self, (System.IntPtr) (void*) &result);
        return result;
      }
      set
      {
        CameraComponent.CameraComponent_SetProjectionOffset_private(((INativeReference) this).Self, (System.IntPtr) (void*) &value);
      }
    }

    void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
    {
      // A non-zero level means the token belongs to an ancestor class. The call is passed to the
      // base with the level lowered by one, until it reaches the class that owns the token.
      if (level != 0)
      {
        base.WriteFastValue(token, level - 1, value);
      }
      else
      {
        switch (token)
        {
          // These tokens are read-only members: RenderCameraSceneNode, VerticalFov, HorizontalFov,
          // the matrices and the direction vectors. A write to them is accepted and silently
          // ignored rather than thrown.
          case 1:
            break;
          case 5:
            break;
          case 6:
            break;
          case 18:
            break;
          case 19:
            break;
          case 20:
            break;
          case 21:
            break;
          case 22:
            break;
          case 23:
            break;
          case 24:
            break;
          case 25:
            break;
          case 2:
            // The casts are unboxing conversions, so the boxed value must be exactly the member's
            // type. A boxed double sent to a float member throws InvalidCastException.
            this.FOV = (Angle) value;
            break;
          case 3:
            this.Near = (float) value;
            break;
          case 4:
            this.Far = (float) value;
            break;
          case 7:
            this.Magnification = (float) value;
            break;
          case 8:
            this.Main = (bool) value;
            break;
          case 9:
            this.Near_private = (float) value;
            break;
          case 10:
            this.Far_private = (float) value;
            break;
          case 11:
            this.AspectRatio = (float) value;
            break;
          case 12:
            this.FOVMode = (CameraComponent.FOVModeType) value;
            break;
          case 13:
            this.FOV_private = (float) value;
            break;
          case 14:
            this.Clear = (bool) value;
            break;
          case 15:
            this.ClearColor = (Color) value;
            break;
          case 16:
            this.IsOrthogonal = (bool) value;
            break;
          case 17:
            this.Magnification_private = (float) value;
            break;
          case 26:
            this.ProjectionOffset_private = (Vector2) value;
            break;
          default:
            // Only tokens missing from this switch throw. Every token in the map is handled either
            // here or by the no-op cases above.
            throw new FastAccessException(token);
        }
      }
    }

    object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
    {
      // The level is routed the same way as in SetFastValue: a non-zero level is lowered by one
      // and handled by the base.
      if (level != 0)
        return base.ReadFastValue(token, level - 1);
      switch (token)
      {
        case 1:
          return (object) this.RenderCameraSceneNode;
        case 2:
          return (object) this.FOV;
        case 3:
          return (object) this.Near;
        case 4:
          return (object) this.Far;
        case 5:
          return (object) this.VerticalFov;
        case 6:
          return (object) this.HorizontalFov;
        case 7:
          return (object) this.Magnification;
        case 8:
          return (object) this.Main;
        case 9:
          return (object) this.Near_private;
        case 10:
          return (object) this.Far_private;
        case 11:
          return (object) this.AspectRatio;
        case 12:
          return (object) this.FOVMode;
        case 13:
          return (object) this.FOV_private;
        case 14:
          return (object) this.Clear;
        case 15:
          return (object) this.ClearColor;
        case 16:
          return (object) this.IsOrthogonal;
        case 17:
          return (object) this.Magnification_private;
        case 18:
          return (object) this.Projection;
        case 19:
          return (object) this.View;
        case 20:
          return (object) this.ViewProjection;
        case 21:
          return (object) this.ViewProjectionInverse;
        case 22:
          return (object) this.ProjectionInverse;
        case 23:
          return (object) this.RightVector;
        case 24:
          return (object) this.UpVector;
        case 25:
          return (object) this.FrontVector;
        case 26:
          return (object) this.ProjectionOffset_private;
        default:
          throw new FastAccessException(token);
      }
    }

    /// <summary>FAST ACCESS KEY</summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    protected static int ResolveCameraComponentFastToken(FastTokenKey fastTokenKey, int level)
    {
      // The map is built lazily on first lookup. The method is marked Synchronized, so two threads
      // racing here cannot both build it or read it half-filled.
      if (CameraComponent.__FastAccessMap == null)
        CameraComponent.__FastAccessMap = new Dictionary<FastTokenKey, int>(26) { {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "RenderCameraSceneNode"), 1}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "FOV"), 2}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Near"), 3}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Far"), 4}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "VerticalFov"), 5}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "HorizontalFov"), 6}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Magnification"), 7}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Main"), 8}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Near_private"), 9}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Far_private"), 10}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "AspectRatio"), 11}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "FOVMode"), 12}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "FOV_private"), 13}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Clear"), 14}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "ClearColor"), 15}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "IsOrthogonal"), 16}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Magnification_private"), 17}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "Projection"), 18}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "View"), 19}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "ViewProjection"), 20}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "ViewProjectionInverse"), 21}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "ProjectionInverse"), 22}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "RightVector"), 23}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "UpVector"), 24}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "FrontVector"), 25}, {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.CameraComponent", "ProjectionOffset_private"), 26} };
      int num;
      // A miss means the member is not declared on this class. The lookup moves up to
      // SceneNodeComponent one level higher, and that level is later used to route the call back
      // to the base.
      if (!CameraComponent.__FastAccessMap.TryGetValue(fastTokenKey, out num))
      {
        level = level + 1;
        num = SceneNodeComponent.ResolveSceneNodeComponentFastToken(fastTokenKey, level);
      }
      else
        num |= level << 24;
      return num;
    }

    /// <summary>Bit flag for the camera's transforms</summary>
    public enum CameraTransformBit
    {
      Projection = 1,
      View = 2,
      /// <summary>
      /// All is the union of Projection (1) and View (2), so it can be tested as a bit mask.
      /// </summary>
      All = 3,
    }

    /// <summary>The available field of view modes</summary>
    public enum FOVModeType
    {
      /// <summary>Horizontal FOV</summary>
      Horizontal,
      /// <summary>Vertical FOV</summary>
      Vertical,
    }
  }
}
