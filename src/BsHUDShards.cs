using UnityEngine;

/// <summary>
/// Script to control the mini-display element of shards
/// </summary>
public class BsHUDShards : MonoBehaviour
{
    /// <summary>
    /// The shard count label
    /// </summary>
    public SpriteText CountText;
    
    /// <summary>
    /// The sprite that will be replaced by a shard icon
    /// </summary>
    public SpriteBase Icon;

    bool canShow = false;
    bool visible = false;

	void Start()
	{
		Hide();
	}

    void OnDestroy()
    {
        if (BSPlayerStats.InstanceExists)
        {
            // Hide also unsubscribes, so this only matters for an object destroyed while still
            // shown.
            BSPlayerStats.Instance.OnShardsOwnedChanged -= OnShardsOwnedChanged;
        }
    }

    public void Show( )
    {
        canShow = true;
        if (BSPlayerStats.InstanceExists)
        {
            // Events subscribe only while shown, so the counter is not updated while hidden. The
            // handler is removed first, so a second Show still subscribes it once.
            BSPlayerStats.Instance.OnShardsOwnedChanged -= OnShardsOwnedChanged;
            BSPlayerStats.Instance.OnShardsOwnedChanged += OnShardsOwnedChanged;
            int newCount = BSPlayerStats.Instance.GetUnusedShardsCount();
            // Zero shards keeps the display hidden, but the subscription stays so a later gain can
            // show it.
            if (newCount > 0)
            {
                if (null != CountText)
                {
                    CountText.Text = BSPlayerStats.Instance.GetUnusedShardsCount().ToString();
                }
				visible = true;
                gameObject.SetActiveRecursively(true);
            }
        }
    }

    public void Hide( )
    {
        if (BSPlayerStats.InstanceExists)
        {
            BSPlayerStats.Instance.OnShardsOwnedChanged -= OnShardsOwnedChanged;
        }
        canShow = false;
        visible = false;
        gameObject.SetActiveRecursively(false);
    }

    public void OnShardsOwnedChanged()
    {
        if (null != CountText && BSPlayerStats.InstanceExists)
        {
            int newCount = BSPlayerStats.Instance.GetUnusedShardsCount();
            CountText.Text = BSPlayerStats.Instance.GetUnusedShardsCount().ToString();
            if (newCount > 0)
            {
                // canShow stops a shard gain from bringing the display up while the HUD has it
                // hidden.
                if (canShow && !visible)
                {
					visible = true;
                    gameObject.SetActiveRecursively(true);
                }
            }
            else
            {
                if (visible)
                {
					visible = false;
                    gameObject.SetActiveRecursively(false);
                }
            }
        }
    }
}
