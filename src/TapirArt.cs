/*
 * Cuts an embedded sprite sheet into eight cells and draws the cell for a gesture and time,
 * stretched with nearest-neighbor sampling. Frame maps a gesture and elapsed time to a cell index.
 * Draw fills the whole target, adding a vertical bounce while walking, and DrawIcon crops head
 * cells for the tray icon.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;

namespace Ixtelio.Tapir {
    public enum Gesture { Idle, Blink, LookAway, Stretch, Walk, Sleep }

    // Chaque cellule de l'atlas contient un geste entier.
    public static class Art {
        /// <summary>
        /// Two rows of four cells, about 443 px square. Widths and heights alternate between 443
        /// and 444 so the cells tile the sheet without gaps.
        /// </summary>
        static readonly Rectangle[] Frames = {
            new Rectangle(0,0,443,443),
            new Rectangle(443,0,444,443),
            new Rectangle(887,0,443,443),
            new Rectangle(1330,0,444,443),
            new Rectangle(0,443,443,444),
            new Rectangle(443,443,444,444),
            new Rectangle(887,443,443,444),
            new Rectangle(1330,443,444,444)
        };
        static readonly Bitmap Atlas = Load();
        static readonly Bitmap[] Sprites = Cut();

        /// <summary>
        /// Each cell is intersected with the sheet first, because Clone throws for a rectangle
        /// outside the image.
        /// </summary>
        static Bitmap[] Cut() {
            var sprites=new Bitmap[Frames.Length];
            for(int i=0;i<sprites.Length;i++) {
                var clipped=Rectangle.Intersect(Frames[i],new Rectangle(0,0,Atlas.Width,Atlas.Height));
                sprites[i]=Atlas.Clone(clipped,System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            }
            return sprites;
        }

        /// <summary>
        /// GDI+ needs the source stream for the life of an Image, so the image is copied into a new
        /// Bitmap before the stream closes. A missing resource throws on first use of Art.
        /// </summary>
        static Bitmap Load() {
            using(Stream s=typeof(Art).Assembly.GetManifestResourceStream("TapirAtlas")) {
                if(s==null) throw new InvalidOperationException("Illustrations du tapir absentes de l’exécutable.");
                using(Image image=Image.FromStream(s)) return new Bitmap(image);
            }
        }

        /// <summary>
        /// Blink repeats a 2 s cycle of cells 0‑1‑2‑3‑2‑1‑0; at time 3.0 the position is 1.0 s,
        /// giving cell 3. Stretch shows cell 0 for the first 0.55 s of every 5 s and cell 5
        /// otherwise. Walk alternates cells 6 and 7 every 1/2.6 ≈ 0.38 s. Reduced motion picks one
        /// still cell.
        /// </summary>
        static int Frame(Gesture state,double time,bool reduced) {
            if(state==Gesture.Sleep) return 2;
            if(state==Gesture.Blink) {
                if(reduced) return 3;
                double second=time%2.0;
                if(second<0.25) return 0;
                if(second<0.55) return 1;
                if(second<0.9) return 2;
                if(second<1.35) return 3;
                if(second<1.65) return 2;
                if(second<1.85) return 1;
                return 0;
            }
            if(state==Gesture.LookAway) return 4;
            if(state==Gesture.Stretch) return !reduced&&(time%5.0)<=0.55?0:5;
            if(state==Gesture.Walk) {
                if(!reduced) return ((int)(time*2.6))%2==0?6:7;
                // Sans mouvement: geste statique.
                return 6;
            }
            return 0;
        }

        // Le sprite est recopié au plus proche voisin, sans lissage.
        public static void Draw(Graphics g,int width,int height,Gesture state,double time,double progress,bool reduced) {
            g.SmoothingMode=SmoothingMode.None;
            g.InterpolationMode=InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode=PixelOffsetMode.Half;
            int index=Frame(state,time,reduced);
            // The bounce is |sin(8.16·t)| × 2.5 % of the height, drawn as an upward shift. At 240
            // px it reaches 6 px.
            float bounce=state==Gesture.Walk&&!reduced?(float)Math.Abs(Math.Sin(time*8.16))*height*0.025f:0f;
            g.DrawImage(Sprites[index],new Rectangle(0,(int)-Math.Round(bounce),width,height));
        }

        // La tête occupe environ la moitié de la cellule: cadrer le corps
        // entier laisse une silhouette trop petite dans la zone de notification.
        public static void DrawIcon(Graphics g,int size,Gesture state,double time,bool reduced) {
            int index=Frame(state,time,reduced);
            g.SmoothingMode=SmoothingMode.None;
            g.InterpolationMode=InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode=PixelOffsetMode.Half;
            float bounce=(state==Gesture.Idle||state==Gesture.Sleep||reduced)?0f:(float)Math.Abs(Math.Sin(time*7))*size*0.035f;
            // Cells 0, 1 and 4 are cropped to source pixels 45 to width−45 across and 20 to 335
            // down. Other cells are drawn whole.
            Rectangle crop=(index==0||index==1||index==4)
                ? new Rectangle(45,20,Sprites[index].Width-90,315)
                : new Rectangle(0,0,Sprites[index].Width,Sprites[index].Height);
            g.DrawImage(Sprites[index],new Rectangle(0,-(int)Math.Round(bounce),size,size),crop,GraphicsUnit.Pixel);
        }
    }
}
