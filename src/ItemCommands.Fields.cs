using UnityEngine;

public partial class CreateItemCommand { private readonly Vector3 position; }
public partial class MoveItemCommand { private readonly Vector3 originalPosition, newPosition; }
public partial class RotateItemCommand { private readonly Quaternion originalRotation, newRotation; }
public partial class ScaleItemCommand { private readonly Vector3 originalScale, newScale; }
