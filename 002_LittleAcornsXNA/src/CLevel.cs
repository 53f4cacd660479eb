/*
 * Holds one loaded level: the scene data read through the asset manager, a tile map and a backdrop
 * built around it, and a handle back to the owning game. Render draws the tile map and
 * RenderBackdrop draws the backdrop as separate calls, so the caller decides how the layers are
 * ordered. Entities are handed out as CEntityInstanceData, which copies a scene entity's fields
 * and precomputes a 2D transform from its rotation, scale and position.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CLevel
    {
        private CGame               m_Game;             // Our parent
        private CTileMap            m_TileMap;          // Our tile map
        private CBackdrop           m_Backdrop;
        private SceneData           m_SceneData;        // XNA scene data, loaded from file as xml by content pipeline

        //--------------------------------
        public CLevel(CGame parent, string szLevelFile)
        {
            m_Game                      = parent;
            // Scene data is loaded before the tile map and backdrop are built, so it is already
            // reachable through GetSceneData while they are constructed.
            m_SceneData                 = CAssetManager.LoadAsset<SceneData>(EAssetGroup.Level, szLevelFile);
            m_TileMap                   = new CTileMap(this);
            m_Backdrop                  = new CBackdrop(this);
        }

        //--------------------------------
        public void Dispose()
        {
            // Dispose releases the tile map and backdrop and nulls every reference, so the level
            // cannot be rendered or queried afterwards and Dispose itself must run only once.
            m_TileMap.Dispose();
            m_TileMap                   = null;
            m_Backdrop.Dispose();
            m_Backdrop=null;
            m_SceneData=null;
            m_Game = null;
        }

        //--------------------------------
        public void Update(float fTimeStep)
        {
        }

        //--------------------------------
        public void Render()
        {
            m_TileMap.Render();
        }

        public void RenderBackdrop()
        {
            m_Backdrop.Render();
        }

        public CTileMap GetTileMap()
        {
            return(m_TileMap);
        }

        public SceneData GetSceneData()
        {
            return(m_SceneData);
        }

        public CGame GetGame()
        {
            return(m_Game);
        }

        public int GetNumEntities()
        {
            return(m_SceneData.levelEntities.Length);
        }

        /// <summary>
        /// Valid indices are 0 to GetNumEntities() - 1; each call builds a fresh copy, so two calls
        /// for the same index give separate objects with separate transforms.
        /// </summary>
        public CEntityInstanceData GetEntity(int iIdx)
        {
            return new CEntityInstanceData(m_SceneData.levelEntities[iIdx]);
        }
    }

    /// <summary>
    /// Copy of a scene entity with typed accessors; the transform is built once in the constructor,
    /// so later changes to Position, Rotation or Scale do not reach GetXForm.
    /// </summary>
    public class CEntityInstanceData : SceneEntity
    {
        private CXForm2D        m_XForm = new CXForm2D();

        //--------------------------------
        public CEntityInstanceData(SceneEntity ent) 
        {
            TypeID                      = ent.TypeID;
            Type                        = ent.Type;
            Position                    = ent.Position;
            UID                         = ent.UID;
            LinkUID                     = ent.LinkUID;
            Text                        = ent.Text;
            ExtraData                   = ent.ExtraData;
            Rotation                    = ent.Rotation;
            Scale                       = ent.Scale;
            Speed                       = ent.Speed;
            Phase                       = ent.Phase;
            Motion                      = ent.Motion;
            m_XForm.Set(Rotation, Scale.X, Scale.Y, Position.X, Position.Y, Position.Z);
        }

        //--------------------------------
        public SVector2D GetPos()
        {
            // Z is dropped; only X and Y reach the returned 2D vector.
            return(new SVector2D(Position.X, Position.Y));
        }

        //--------------------------------
        public int GetTypeID()
        {
            return(TypeID);
        }

        //--------------------------------
        public int GetLinkUID()
        {
            return(LinkUID);
        }

        //--------------------------------
        public int GetUID()
        {
            return(UID);
        }

        //--------------------------------
        public CXForm2D GetXForm()
        {
            return(m_XForm);
        }

        //--------------------------------
        public float GetSpeed()
        {
            return(Speed);
        }

        //--------------------------------
        public float GetPhase()
        {
            return(Phase);
        }

        //--------------------------------
        public EEntityMotion GetMotion()
        {
            // The stored motion value is cast straight to EEntityMotion, so its numbering must
            // match that enum.
            return((EEntityMotion)Motion);
        }

        //--------------------------------
        public string GetExtraData()
        {
            return(ExtraData);
        }
    }
}
