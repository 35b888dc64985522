/*
 * Base for components that change an object once from its grid cell: the cell becomes a repeatable
 * integer that subclasses turn into a transform.
 */
using UnityEngine;
using Cyrotor.Unity.Framework;

public abstract class StartWithTransformation : Cyrotor.Unity.Framework.Behaviour 
{
	public void ApplyTransformation(WorldPosition worldPosition)
	{
		// Row 2, column 3 gives 23*2 + 17*3 = 97; the same cell always yields the same value.
		int r = 23 * worldPosition.Row + 17 * worldPosition.Column;
		this.ApplyTransformation (r, worldPosition);
	}
	
	public abstract void ApplyTransformation(int randomValue, WorldPosition worldPosition);
	
	public abstract Matrix4x4 ApplyTransformationToMatrix(int randomValue, Matrix4x4 matrix);

	public abstract StartWithTransformation.StartWithTransformationNotABehaviour CreateStartWithTransformationNotABehaviourInstance();


    public abstract class StartWithTransformationNotABehaviour
    {
        public abstract Matrix4x4 ApplyTransformationToMatrix(int randomValue, Matrix4x4 matrix, WorldPosition worldPosition);
    }
}
