/*
 * A base for list rows that hold a model and redraw it in LateUpdate whenever the model's Version
 * is above the last version recorded by UpdateVersion.
 */
using UnityEngine;

public class ListItem<T> : MonoBehaviour where T : Model {

	public T model;
	protected int model_version;

	public virtual void UpdateContent() {}

	protected void UpdateVersion()
	{
		this.model_version = this.model.Version;
	}

	protected virtual void OnLateUpdate()
	{
        if (this.model != null && this.model_version < this.model.Version)
        {
			this.UpdateContent();
			this.UpdateVersion();
		}
	}

	void LateUpdate()
	{
		this.OnLateUpdate();
	}
}
