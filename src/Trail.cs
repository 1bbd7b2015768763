/*
 * Draws a predicted path with two LineRenderers under one hidden root, which is built on the first
 * Show and kept across scene loads. Show copies the first count points into the line. When a ring
 * is wanted, Show also circles the last point and records that point in Landing. Hide clears
 * Landing and deactivates the root.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace SBGItems;

// A drawn flight path, with a ring where the ball comes down.
internal sealed class Trail
{
    private const int RingPoints = 24;

    private GameObject root;
    private LineRenderer line;
    private LineRenderer ring;

    public Vector3? Landing;

    public void Hide()
    {
        Landing = null;
        if (root != null && root.activeSelf) root.SetActive(false);
    }

    public void Show(Vector3[] pts, int count, bool hasRing, Color color, float width)
    {
        if (root == null) Build();
        var mat = Hud.Mat(color);
        // If the material or the objects are unavailable, Show returns early and Landing keeps its
        // old value.
        if (root == null || line == null || ring == null || mat == null) return;

        root.SetActive(true);
        line.sharedMaterial = ring.sharedMaterial = mat;
        line.startWidth = line.endWidth = ring.startWidth = ring.endWidth = width;
        line.positionCount = count;
        line.SetPositions(pts);
        ring.enabled = hasRing;
        Landing = hasRing ? pts[count - 1] : null;
        if (!hasRing) return;

        // The ring sits 0.05 m above the landing point with a 0.6 m radius; at i = 6 the angle is
        // π/2, giving an offset of (0, 0, 0.6).
        var centre = pts[count - 1] + Vector3.up * 0.05f;
        for (var i = 0; i < RingPoints; i++)
        {
            var angle = i * Mathf.PI * 2f / RingPoints;
            ring.SetPosition(i, centre + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 0.6f);
        }
    }

    private void Build()
    {
        root = new GameObject("SBGItemsTrail") { hideFlags = HideFlags.HideAndDontSave };
        Object.DontDestroyOnLoad(root);
        line = NewLine(false);
        ring = NewLine(true);
        ring.positionCount = RingPoints;
    }

    private LineRenderer NewLine(bool loop)
    {
        var go = new GameObject(loop ? "ring" : "line") { hideFlags = HideFlags.HideAndDontSave };
        go.transform.SetParent(root.transform, false);
        var lr = go.AddComponent<LineRenderer>();
        lr.useWorldSpace = true;
        lr.loop = loop;
        lr.shadowCastingMode = ShadowCastingMode.Off;
        lr.receiveShadows = false;
        return lr;
    }
}
