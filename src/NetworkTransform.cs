/*
 * FromTransform captures an object's name, position, rotation and scale. ToSFSObject writes them
 * under id plus nine float keys, and FromSFSObject reads the same keys back. Sender and receiver
 * must therefore keep these key names in step.
 */
using UnityEngine;
using Sfs2X.Entities.Data;

/// <summary>
/// The position, rotation and scale of a named object, as sent to the other players.
/// Receivers find the object by its name (Id).
/// </summary>
public class NetworkTransform
{
	public string Id { get; set; }
	public Vector3 Position { get; set; }
	public Quaternion Rotation { get; set; }
	public Vector3 LocalScale { get; set; }

	public static NetworkTransform FromTransform(Transform transform)
	{
		NetworkTransform ntransform = new NetworkTransform();
		ntransform.Id = transform.name;
		ntransform.Position = transform.position;
		ntransform.Rotation = transform.rotation;
		ntransform.LocalScale = transform.localScale;
		return ntransform;
	}

	public static NetworkTransform FromSFSObject(ISFSObject data)
	{
		NetworkTransform ntransform = new NetworkTransform();
		ntransform.Id = data.GetUtfString("id");
		ntransform.Position = new Vector3(data.GetFloat("x"), data.GetFloat("y"), data.GetFloat("z"));
		ntransform.Rotation = Quaternion.Euler(data.GetFloat("rx"), data.GetFloat("ry"), data.GetFloat("rz"));
		ntransform.LocalScale = new Vector3(data.GetFloat("sx"), data.GetFloat("sy"), data.GetFloat("sz"));
		return ntransform;
	}

	public void ToSFSObject(ISFSObject data)
	{
		// Rotation travels as Euler degrees in the range 0 to 360. A z turn of -90 is sent as 270,
		// and Quaternion.Euler rebuilds the same rotation from it.
		Vector3 rotation = Rotation.eulerAngles;
		data.PutUtfString("id", Id);
		data.PutFloat("x", Position.x);
		data.PutFloat("y", Position.y);
		data.PutFloat("z", Position.z);
		data.PutFloat("rx", rotation.x);
		data.PutFloat("ry", rotation.y);
		data.PutFloat("rz", rotation.z);
		data.PutFloat("sx", LocalScale.x);
		data.PutFloat("sy", LocalScale.y);
		data.PutFloat("sz", LocalScale.z);
	}
}
