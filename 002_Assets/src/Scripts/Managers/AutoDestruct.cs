using UnityEngine;

// Destroys its object timeToDeath seconds after Reset
public class AutoDestruct : MonoBehaviour
{
    public float timeToDeath = 1f;

    private float timeLeft;

    void Awake()
    {
        Reset();
    }

    public void Reset()
    {
        timeLeft = timeToDeath;
    }

    void Update()
    {
        timeLeft -= Time.deltaTime;
        if (timeLeft <= 0f)
        {
            Destroy(gameObject);
        }
    }
}
