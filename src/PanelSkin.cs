/*
 * Builds a framed panel from PackedSprite pieces around a BoxCollider: four corners, four edges, a
 * centre fill and an optional arrow. Init stores the arrow settings, destroys any earlier pieces,
 * reads the collider's size and centre only on the first call, and creates 9 or 10 hidden sprites,
 * each paused on its own frame of one animation. It then schedules Skin 0.01 s later. Skin sets
 * anchors, places and stretches each piece around m_vSize and m_vCenter, shows the pieces, and
 * grows the collider by the corner width. SetSize changes the inner size and reskins at once.
 */
using System.Collections;
using UnityEngine;

/*! \brief Skin a panel like the battle tutorial ones using SimpleSpriteAnim's
 * Every sprites has to be the same size (default size from Frame Inspector !).
 */
[RequireComponent(typeof(UnityEngine.BoxCollider))]
public class PanelSkin : MonoBehaviour
{
    /// <summary>
    /// Index i holds the piece paused on frame i; index 9 is the arrow, present only when m_nArrow
    /// is zero or more.
    /// </summary>
    private ArrayList m_Sprites; /**<! ArrayList of PackedSprite using SimpleSpriteAnim */
    public Camera RenderCamera;
    public PackedSprite spritePrefab;
    /// <summary>
    /// The panel's inner size, without the frame; Skin reads it but never writes it back, so
    /// reskinning does not add the border twice.
    /// </summary>
    private Vector3 m_vSize;
    private Vector3 m_vCenter;
    private float m_fArrowOffset;
    /// <summary>
    /// -1 means no arrow; 1 mirrors the arrow's x position, and any other value of zero or more
    /// leaves it as is.
    /// </summary>
    private int m_nArrow;

    /*! Initialise and place the sprites around the box collider */
    public void Init(int nAnim = 0, float fArrowOffset = 0.0f, int nArrow = -1)
    {
        m_fArrowOffset = fArrowOffset;
        m_nArrow = nArrow;
        // True on any later Init, when the collider already holds a grown size from an earlier
        // Skin.
        bool bSkinned = (m_Sprites != null);

        if (m_Sprites != null)
        {
            foreach (PackedSprite sprite in m_Sprites)
            {
                Destroy(sprite.gameObject);
            }
        }
        m_Sprites = new ArrayList(9);
        BoxCollider collider = GetComponent<BoxCollider>();
        if (collider == null)
        {
            Debug.LogWarning("PanelSkin : Need a Box Collider to size the skin !");
            // With no collider the panel falls back to a 100 by 100 inner size centred on the
            // origin.
            m_vSize = new Vector3(100.0f, 100.0f, 1.0f);
            m_vCenter = Vector3.zero;
        }
        else if (bSkinned == false)
        {
            // Once skinned, the collider holds the skin's grown size : keep the panel's own
            m_vSize = collider.size;
            m_vCenter = collider.center;
        }

        // Nine frame pieces, plus a tenth for the arrow.
        for (int i = 0; i < (m_nArrow < 0 ? 9 : 10); ++i)
        {
            PackedSprite newSprite = Instantiate(spritePrefab) as PackedSprite;
            newSprite.transform.parent = transform;
            newSprite.transform.localPosition = Vector3.zero;
            newSprite.transform.localScale = Vector3.one;
            // Animation nAnim starts at frame index i and is then paused, so piece i always shows
            // frame i.
            newSprite.PlayAnim(nAnim, i);
            newSprite.PauseAnim();
            newSprite.renderCamera = RenderCamera;
            newSprite.SetCamera();
            newSprite.SetAnchor(SpriteRoot.ANCHOR_METHOD.UPPER_LEFT);
            newSprite.SetBleedCompensation(0.5f, 0.5f);
            // Pieces stay hidden until Skin has placed them, which avoids a frame drawn at the
            // origin.
            newSprite.Hide(true);
            m_Sprites.Add(newSprite);
        }

        // Skin runs later through Invoke; SetSize calls it directly instead.
        this.Invoke("Skin", 0.01f);
    }

    /*! Correctly set the sprite position considering back-ground/panel position */
    private void SetSpritePos(PackedSprite sprite, Vector3 vPos)
    {
        sprite.transform.localPosition = vPos;
    }

    /*! Position and size the sprites and the collider (+ bleed compenstaion) */
    public void Skin()
    {
        if (m_Sprites == null)
        {
            return;
        }
        int width = (int)m_vSize.x;
        // Clearing the low bit makes the size even, so halves are whole numbers: 101.7 becomes
        // 101, then 100, and halfWidth is 50.
        width &= ~(1);
        int height = (int)m_vSize.y;
        height &= ~(1);
        float halfHeight = height * 0.5f;
        float halfWidth = width * 0.5f;

        PackedSprite ps;
        // vPos is the inner rectangle's upper-left corner, offset by the collider centre.
        Vector3 vPos = new Vector3(-halfWidth, halfHeight, 0.0f) + m_vCenter;
        Vector3 vLocalPos = vPos;

        // Upper-left corner
        ps = m_Sprites[0] as PackedSprite;
        // A bottom-right anchor puts the corner piece outside the inner rectangle, above and to
        // the left of it.
        ps.SetAnchor(SpriteRoot.ANCHOR_METHOD.BOTTOM_RIGHT);
        SetSpritePos(ps, vLocalPos);

        // Keep the sprite's width
        float fSpriteWidth = ps.width;

        // Upper-left ; expand in x
        vLocalPos.z = 1.0f;
        ps = m_Sprites[1] as PackedSprite;
        ps.SetAnchor(SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT);
        SetSpritePos(ps, vLocalPos);
        // Piece 1 runs along the top edge, anchored at the left and stretched to the inner width.
        ps.SetSize(width, ps.height);

        // Top ; expand in x
        ps = m_Sprites[2] as PackedSprite;
        // fNewX is the inner rectangle's right edge (width 100, centre x 0 gives 50); pieces 2, 5
        // and 8 hang from it.
        float fNewX = halfWidth + m_vCenter.x;
        vLocalPos = vPos;
        vLocalPos.x = fNewX;
        vLocalPos.z = 0.0f;
        ps.SetAnchor(SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT);
        SetSpritePos(ps, vLocalPos);

        // Upper-right ; expand in x and y
        vLocalPos = vPos;
        vLocalPos.z = 1.0f;
        ps = m_Sprites[3] as PackedSprite;
        ps.SetAnchor(SpriteRoot.ANCHOR_METHOD.UPPER_RIGHT);
        // Piece 3 is the left edge, hanging below the corner and stretched to the inner height.
        ps.SetSize(ps.width, height);
        SetSpritePos(ps, vLocalPos);

        // Upper-right ; expand in x
        vLocalPos.z = 2.0f;
        ps = m_Sprites[4] as PackedSprite;
        ps.SetAnchor(SpriteRoot.ANCHOR_METHOD.UPPER_LEFT);
        // Piece 4 fills the whole inner rectangle; z 0, 1 and 2 keep overlapping pieces at
        // separate depths.
        ps.SetSize(width, height);
        SetSpritePos(ps, vLocalPos);

        // Upper-right ; expand in y
        vLocalPos = vPos;
        vLocalPos.x = fNewX;
        vLocalPos.z = 1.0f;
        ps = m_Sprites[5] as PackedSprite;
        ps.SetAnchor(SpriteRoot.ANCHOR_METHOD.UPPER_LEFT);
        ps.SetSize(ps.width, height);
        SetSpritePos(ps, vLocalPos);

        // Bottom-right
        ps = m_Sprites[6] as PackedSprite;
        // vPos moves to the bottom edge; pieces 6 to 8 use upper anchors, so they hang below it.
        vPos.y = -halfHeight + m_vCenter.y;
        vLocalPos = vPos;
        vLocalPos.z = 0.0f;
        ps.SetAnchor(SpriteRoot.ANCHOR_METHOD.UPPER_RIGHT);
        SetSpritePos(ps, vLocalPos);

        vLocalPos.z = 1.0f;
        ps = m_Sprites[7] as PackedSprite;
        ps.SetAnchor(SpriteRoot.ANCHOR_METHOD.UPPER_LEFT);
        ps.SetSize(width, ps.height);
        SetSpritePos(ps, vLocalPos);

        ps = m_Sprites[8] as PackedSprite;
        vLocalPos.x = fNewX;
        vLocalPos.z = 0.0f;
        ps.SetAnchor(SpriteRoot.ANCHOR_METHOD.UPPER_LEFT);
        SetSpritePos(ps, vLocalPos);

        // Maybe we've an arrow display
        if (m_nArrow >= 0)
        {
            ps = m_Sprites[9] as PackedSprite;
            // With width 200 and centre x 0, fNewX is 100, so x is 50 plus the offset; an offset
            // of 10 gives 60, and m_nArrow 1 mirrors this to -60.
            vLocalPos.x = fNewX * 0.5f + m_fArrowOffset;
            if (m_nArrow == 1)
            {
                vLocalPos.x *= -1.0f;
            }
            // The bottom-centre anchor at the top edge makes the arrow stand above the panel.
            vLocalPos.y = halfHeight;
            vLocalPos.z = 0.0f;
            ps.SetAnchor(SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER);
            SetSpritePos(ps, vLocalPos);
        }

        foreach (PackedSprite sprite in m_Sprites)
        {
            sprite.Hide(false);
        }

        BoxCollider bc = GetComponent<BoxCollider>();
        if (bc != null)
        {
            Vector3 vSize = m_vSize;
            // Both axes grow by twice the corner width: a 200 by 100 panel with 16-wide corners
            // gets a 232 by 132 collider.
            vSize.x += 2 * fSpriteWidth;
            vSize.y += 2 * fSpriteWidth;
            bc.size = vSize;
        }
    }

    /*! Destroy the skin's sprites */
    public void Delete()
    {
        foreach (PackedSprite sprite in m_Sprites)
        {
            sprite.Delete();
        }
    }

    /*! Draw the skin's outline in editor */
    void OnDrawGizmos()
    {
        BoxCollider collider = GetComponent<BoxCollider>();
        if (collider != null)
        {
            Gizmos.DrawWireCube(collider.transform.position + collider.center, collider.size);
        }
    }

    /*! Set the collider's size and skin */
    public void SetSize(Vector3 vSize)
    {
        // Later Init calls keep this size, because they read the collider only on the first skin.
        m_vSize = vSize;
        this.Skin();
    }

    /*! Return the curret collider's size */
    public Vector3 GetSize()
    {
        return m_vSize;
    }

    public Vector2 GetCornerSize()
    {
        Vector2 v = Vector2.zero;
        // Before Init has made the pieces, this returns a zero vector.
        if (m_Sprites == null)
        {
            Debug.Log("#### corner null");
            return v;
        }

        PackedSprite corner = m_Sprites[0] as PackedSprite;
        v.x = corner.width;
        v.y = corner.height;
        Debug.Log("#### corner size " + v.y);

        return v;
    }
}
