/*
 * Keeps a list of transforms matched across the network. The authority side sends each transform's
 * pose as a command, and the server relays it to every client. Non-authority clients gather these
 * poses into per-index slots until a finish message copies them as one snapshot onto a stack.
 * Update then blends the objects between the two newest snapshots, lagging behind by a fixed
 * delay, and snaps them on large jumps, respawns or parking. The first entry is the root and
 * travels in world space; the rest travel in their parent's space.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using ModestTree;

public partial class TransformSync : NetAuthorityBehaviour
{
	/// <summary>
	/// Pairs a transform with a flag: receivers always interpolate and respawn its position, but
	/// its rotation only when the flag is set.
	/// </summary>
	[System.Serializable]
	public class SyncableTransfrom
	{
		public bool syncRotation;
		public Transform transform;

		public SyncableTransfrom(Transform transform, bool syncRotation)
		{
			this.syncRotation = syncRotation;
			this.transform = transform;
		}
	}

	protected partial class InterpolationPackage
	{
		/// <summary>
		/// The sender's unscaled time when the stream was finished; the blend fraction is measured
		/// against the gap between two of these.
		/// </summary>
		public float timeStamp;
		/// <summary>
		/// When set on the target snapshot, GetStep returns 1, so receivers jump instead of
		/// blending.
		/// </summary>
		public bool respawn;

		public InterpolationPackage()
		{
			packages = new List<TransformPackage>();
		}
	}

    /// <summary>
    /// Root moves longer than this (compared squared, against 1600) snap instead of blending.
    /// </summary>
    protected const float MaxDistance = 40;
	/// <summary>
	/// A gap in seconds between consecutive snapshots above which ChangePackage restarts the blend
	/// from the current pose.
	/// </summary>
	protected const float MaxDelay = 0.5f;

	[SerializeField]
	public List<SyncableTransfrom> transformsToSync = new List<SyncableTransfrom>();

	//Store future packages
    protected Stack<InterpolationPackage> timeLine = new Stack<InterpolationPackage>();
	/// <summary>
	/// Because the timeline is a stack, Pop returns the newest snapshot first; fromPackage is the
	/// older end of the current blend and toPackage the newer end.
	/// </summary>
	protected InterpolationPackage fromPackage;
	protected InterpolationPackage toPackage;

	/// <summary>
	/// Seconds since the current blend started; GetStep divides it by the snapshot gap.
	/// </summary>
	protected float deltaSyncTime;
	private float time;
	protected bool interpolating;
	protected bool initialized;
	/// <summary>
	/// Set by the first finish message a receiver gets; until then, transform and finish messages
	/// are dropped, and nothing here clears it.
	/// </summary>
	protected bool newPackage;

	/// <summary>
	/// Playback lag in seconds: SyncTime starts this far behind fromPackage.
	/// </summary>
	protected float delay = 0.33f;

	public bool isRespawning;


	/// <summary>
	/// The receiver's playback clock in sender time, advanced each frame.
	/// </summary>
	public float SyncTime { get; set; }

	public int PackageCount
	{
		get { return timeLine.Count; }
	}

	public void StopAutomaticSync()
	{
		StopAllCoroutines();
	}

	/// <summary>
	/// With sendRate zero or below, no coroutine starts.
	/// </summary>
	public void StartAutomaticSync()
	{
		if (sendRate > 0)
		{
			StartCoroutine(UpdateIfConnected());
		}
	}

	/// <summary>
	/// Null entries are dropped first, so each remaining transform gets one pending slot at the
	/// same index.
	/// </summary>
	protected override void NetStart()
	{
		RemoveAllNulls();

		for (var i = 0; i < transformsToSync.Count; i++)
		{
			tempPackages.Add(new TransformPackage());
		}


		initialized = true;
	}

	public override void OnStartAuthority()
	{
		base.OnStartAuthority();
	}

	/// <summary>
	/// Pushes current poses through the server to all clients, where they are applied directly
	/// without interpolation.
	/// </summary>
	protected void NewClientConnected(NetworkConnection conn)
	{
		for (var i = 0; i < transformsToSync.Count; i++)
		{
			CmdUpdateTransformStatus(i, transformsToSync[i].transform.position, transformsToSync[i].transform.rotation);
		}
	}

    [Command(channel = 4)]
	protected void CmdUpdateTransformStatus(int i, Vector3 position, Quaternion rotation)
	{
		RpcUpdateTransformStatus(i, position, rotation);
	}

	[ClientRpc(channel = 4)]
	protected void RpcUpdateTransformStatus(int i, Vector3 position, Quaternion rotation)
	{
		// Indices outside the list are ignored instead of throwing.
		if (transformsToSync == null
			|| i < 0
			|| i >= transformsToSync.Count)
		{
			return;
		}

		transformsToSync[i].transform.position = position;
		transformsToSync[i].transform.rotation = rotation;
	}

	protected void RemoveAllNulls()
	{
		transformsToSync.RemoveAll(t => ObjectUtil.IsNull(t.transform));
	}

	protected void OnDisable()
	{
		// Parks the synced objects on receivers when disabled, but only while a connection exists
		// to carry the commands.
		if (NetService != null && NetService.IsConnected())
		{
			SendUnusedPosition(Time.unscaledTime);
		}
	}

	protected override void NetUpdate()
	{
		SendTransforms(Time.unscaledTime);
	}

	public void SendUnusedPosition(float timeStamp)
	{
		// Far beyond MaxDistance, so receivers snap; the finish message also carries spawn true,
		// which forces a snap in any case.
		var parkedPosition = new Vector3(50000, 50000, 50000);
		for (var i = 0; i < transformsToSync.Count; i++)
		{
			if (ObjectUtil.IsNull(transformsToSync[i].transform))
			{
				continue;
			}

			CmdSendTransform(i, parkedPosition, Quaternion.identity);
		}

		CmdFinishStream(timeStamp, true);
	}

	public void Respawn(Vector3 pos, Quaternion rot, int i = 0)
	{
		// Goes through the server to every client; receivers apply it on their next Update.
		CmdSendRespawn(pos, rot);
	}

	[Command(channel = 4)]
	protected void CmdSendRespawn(Vector3 pos, Quaternion rot)
	{
		RpcReceiveRespawn(pos, rot);
	}

	[ClientRpc(channel = 4)]
	protected void RpcReceiveRespawn(Vector3 pos, Quaternion rot)
	{
		// The authority side keeps its own pose; only other clients take the respawn.
		if (hasAuthority)
		{
			return;
		}

		respawnPos = pos;
		respawnRot = rot;
		isRespawning = true;
	}

	public virtual void SendTransforms(float timeStamp, bool spawn = false)
	{
		for (var i = 0; i < transformsToSync.Count; i++)
		{
			var t = transformsToSync[i];

			// Missing or inactive transforms send nothing, so their receiver slot keeps its
			// previous pose; the finish message is still sent.
			if ( !ObjectUtil.IsNull(t.transform) && t.transform.gameObject.activeInHierarchy )
			{
				// Index 0 is sent in world space, the others in their parent's space.
				var position = i == 0 ? t.transform.position : t.transform.localPosition;
				var rotation = i == 0 ? t.transform.rotation : t.transform.localRotation;
				CmdSendTransform(i, position, rotation);
			}
		}

		CmdFinishStream(timeStamp, spawn);
	}

	[Command(channel = 4)]
	protected void CmdSendTransform(int i, Vector3 position, Quaternion rotation)
	{
		RpcReceiveTransform(i, position, rotation);
	}

	[ClientRpc(channel = 4)]
	protected void RpcReceiveTransform(int i, Vector3 position, Quaternion rotation)
	{
		// Poses are dropped if they arrive before the first finish message, on the authority side,
		// or for an index that has no slot.
		if (!CanStartInterpolation()
			|| hasAuthority
			|| i < 0
			|| tempPackages.Count <= i)
		{
			return;
		}

		tempPackages[i] = new TransformPackage(i, position, rotation);
	}

	[Command(channel = 4)]
	protected void CmdFinishStream(float timeStamp, bool spawn)
	{
		RpcFinishStream(timeStamp, spawn);
	}

	[ClientRpc(channel = 4)]
	protected void RpcFinishStream(float timeStamp, bool spawn)
	{
		if (hasAuthority)
		{
			return;
		}

		// The first finish message only arms the receiver and is not stored, so the first snapshot
		// comes from the second stream.
		if (!CanStartInterpolation())
		{
			newPackage = true;

			return;
		}

		var snapshot = new InterpolationPackage();
		snapshot.timeStamp = timeStamp;
		snapshot.respawn = spawn;
		// Copies the slots so that later poses do not alter this snapshot; slots not refreshed
		// this round carry their previous value.
		snapshot.packages = new List<TransformPackage>(tempPackages);
		timeLine.Push(snapshot);

		// Starts a blend only if none is running and at least two snapshots are stacked.
		StartInterpolation();
	}

	protected bool CanStartInterpolation()
	{
		return initialized && newPackage;
	}

	protected void Update()
	{
		if (hasAuthority)
		{
			return;
		}

		// Both clocks advance on unscaled time, matching the unscaled time stamps the sender uses.
		SyncTime += Time.unscaledDeltaTime;
		deltaSyncTime += Time.unscaledDeltaTime;

		if (!isRespawning)
		{
			Interpolate();

			return;
		}

		// Stopping the blend lets a later finish message start a new blend from snapshots pushed
		// after the respawn.
		interpolating = false;
		setTransformOnRespawn();
	}

	protected void StartInterpolation()
	{
		if (interpolating)
		{
			return;
		}

		if (timeLine.Count < 2)
		{
			return;
		}

		// The top of the stack is the newest snapshot, so the blend runs from the second newest to
		// the newest.
		toPackage = timeLine.Pop();
		fromPackage = timeLine.Pop();

		// For example, with from at 10.0 and delay 0.33, SyncTime starts at 9.67.
		SyncTime = fromPackage.timeStamp - delay;
		deltaSyncTime = 0f;

		interpolating = true;
	}

	protected void setTransformOnRespawn()
	{
		// Old snapshots are dropped so that playback cannot return to the path from before the
		// respawn.
		this.timeLine.Clear();

		for (var i = 0; i < transformsToSync.Count; i++)
		{
			if (i == 0)
			{
				transformsToSync[i].transform.position = respawnPos;

				if (transformsToSync[i].syncRotation)
				{
					transformsToSync[i].transform.rotation = respawnRot;
				}

				// The respawn carries the root's pose only; the children keep their local pose
				// under it, so the lines below are not run.
				break;
			}

			transformsToSync[i].transform.localPosition = respawnPos;

			if (transformsToSync[i].syncRotation)
			{
				transformsToSync[i].transform.localRotation = respawnRot;
			}
		}

		isRespawning = false;
	}

	protected void ChangePackage()
	{
		// With from at 10.0, to at 10.1 and SyncTime starting at 9.67, delta turns positive after
		// 0.43 s; step already reached 1 after 0.1 s, so the object holds at to until then.
		var delta = SyncTime - toPackage.timeStamp;

		// Nothing newer has arrived, so the blend stops and the next finish message restarts it.
		if (delta > 0 && timeLine.IsEmpty())
		{
			interpolating = false;

			return;
		}

		// Advances only if the top snapshot has a different time stamp from the current target.
		if (delta > 0 && System.Math.Abs(timeLine.Peek().timeStamp - toPackage.timeStamp) > float.Epsilon)
		{
			// The overshoot carries into the new blend instead of restarting at zero.
			deltaSyncTime = delta;
			fromPackage = toPackage;
			toPackage = timeLine.Pop();

			// If the gap exceeds MaxDelay and more snapshots are stacked, the blend restarts from
			// the next one down, with its poses replaced by the current ones so movement continues
			// from where the object is.
			if ((toPackage.timeStamp - fromPackage.timeStamp) > MaxDelay && timeLine.Count > 0)
			{
				fromPackage = timeLine.Pop();
				SyncTime = fromPackage.timeStamp - delay;

				for (var i = 0; i < transformsToSync.Count; i++)
				{
					if (i == 0)
					{
                        fromPackage.packages[i] = new TransformPackage(i, transformsToSync[i].transform.position, transformsToSync[i].transform.rotation);
						continue;
					}

					var t = transformsToSync[i];
					fromPackage.packages[i] = new TransformPackage(i, t.transform.localPosition, t.transform.localRotation);
				}
			}

			// The remaining older snapshots are discarded; only from and to stay in use.
			timeLine.Clear();
		}
	}

	protected float GetStep()
	{
		// For example, a gap of 0.1 s and a deltaSyncTime of 0.05 give 0.5; Lerp and Slerp clamp
		// values above 1.
		var total = toPackage.timeStamp - fromPackage.timeStamp;
		var step = deltaSyncTime / total;

		// Only the root's positions decide whether to snap.
		if (IsTooFarAway(fromPackage.packages[0].Position, toPackage.packages[0].Position) || toPackage.respawn)
		{
			step = 1;
		}

		return step;
	}

	protected void Interpolate()
	{
		if (!interpolating)
		{
			return;
		}

		// An empty snapshot has no root pose to read.
		if (fromPackage.packages.Count == 0)
		{
			return;
		}

		// Packages are changed before the step is computed, so the step uses the current pair.
		ChangePackage();

		var step = GetStep();

		for (var i = 0; i < transformsToSync.Count; i++)
		{
			//First transform doesn't suffer from localTransform differences
			if (i == 0)
			{
                transformsToSync[i].transform.position = Vector3.Lerp(fromPackage.packages[i].Position, toPackage.packages[i].Position, step);
				if (transformsToSync[i].syncRotation)
				{
					transformsToSync[i].transform.rotation = Quaternion.Slerp(fromPackage.packages[i].Rotation, toPackage.packages[i].Rotation, step);
				}

				continue;
			}

			transformsToSync[i].transform.localPosition = Vector3.Lerp(fromPackage.packages[i].Position, toPackage.packages[i].Position, step);

			if (transformsToSync[i].syncRotation)
			{
				transformsToSync[i].transform.localRotation = Quaternion.Slerp(fromPackage.packages[i].Rotation, toPackage.packages[i].Rotation, step);
			}
		}
	}

	protected bool IsTooFarAway(Vector3 origin, Vector3 end)
	{
		return Vector3.SqrMagnitude(origin - end) > MaxDistance * MaxDistance;
	}

	protected void OnDestroy()
	{
		timeLine.Clear();
		timeLine = null;
	}

	protected override bool ShouldAddBehaviour()
	{
		// Adds sync when the object has one of these descriptors or its name contains one of these
		// fragments.
		return ObjectUtil.IsNotNull(GetComponent<VehicleMeshDescriptor>()) ||
		       ObjectUtil.IsNotNull(GetComponent<JALTALORTrafficVehicleGraphicsDescriptor>()) ||
		       ObjectUtil.IsNotNull(GetComponent<BellowsDescriptor>()) ||
		       ObjectUtil.IsNotNull(GetComponent<AGXMultipleTransformsDescriptor>()) ||
		       name.Contains("Pedestrian") ||
		       name.Contains("Crossing") ||
		       name.Contains("TrafficCrash") ||
		       name.Contains("BrokenCrash") ||
		       name.Contains("Wheelchair_PF") ||
		       ObjectUtil.IsNotNull(GetComponent<TellaDor.Services.Passengers.PassengerDescriptor>());
	}

	protected override void AddBehaviourToGameObject()
	{
		// Any NetworkTransform here is destroyed at once, with asset destruction allowed.
		var netTransform = GetComponent<NetworkTransform>();
		if (ObjectUtil.IsNotNull(netTransform))
		{
			DestroyImmediate(netTransform, true);
		}
	}

	protected override void DefaultConfiguration()
	{
		// Ten sends per second, root only, rotation included.
		sendRate = 10;
		transformsToSync.Add(new SyncableTransfrom(transform, true));
	}

	public virtual void AddTransform(Transform t, bool interpolateRotation)
	{
		transformsToSync.Add(new SyncableTransfrom(t, interpolateRotation));
	}

	public void RemoveTransform(Transform t)
	{
		// For an unknown transform, FirstOrDefault gives null, and Remove(null) removes nothing
		// unless the list holds a null entry.
		transformsToSync.Remove(transformsToSync.FirstOrDefault(p => p.transform == t));

		// With no transforms left, the component destroys itself.
		if (!transformsToSync.Any())
		{
			DestroyImmediate(this, true);
		}
	}

	public void RemoveBaseTransform()
	{
		RemoveTransform(transform);
	}
}
