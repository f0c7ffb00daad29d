/*
 * Wraps the recognition engine calls. Each method builds a small anonymous payload and hands it to
 * CYAIUtil.Post with an action name, then returns that BaseResult. Recognize does local work
 * first: it shrinks the image to a 64×64 BMP sent as Base64, and it turns a successful reply into
 * an AIModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace JalriMex.AI
{
    /// <summary>
    /// AI识别引擎（ai_host）：识别图片、新增学习、强化学习、删除商品样本、鉴权
    /// </summary>
    public class AIBLL : IAIBLL
    {
        /// <summary>送引擎的图片边长（引擎取颜色特征，缩小即可）</summary>
        private const int ImageSize = 64;

        /// <summary>识别图片；bytes 不为空时先写入 fileName。成功时 Data 为 AIModel（名称、前5置信度、图片特征）
        /// 
        /// </summary>
        public BaseResult Recognize(string fileName, byte[] bytes = null, long count = 0)
        {
            // If the file is missing or cannot be read, image stays null and the request is still
            // posted with count.
            string image = null;
            try
            {
                if (bytes != null)
                {
                    StreamUtil.WriteByteToFile(bytes, fileName);
                }
                if (File.Exists(fileName))
                {
                    // The using blocks release the file handle that Image.FromFile holds, so the
                    // same file can be overwritten later.
                    using (Image source = Image.FromFile(fileName))
                    using (Bitmap small = new Bitmap(source, ImageSize, ImageSize))
                    using (MemoryStream ms = new MemoryStream())
                    {
                        small.Save(ms, ImageFormat.Bmp);
                        image = Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Info("Recognize=>Exception=>" + ex.Message);
            }
            BaseResult br = CYAIUtil.Post("recognize", new { image, count });
            if (br.Success)
            {
                // On success Data arrives as a JSON string and is replaced by the parsed model, so
                // callers read it as AIModel.
                br.Data = JsonConvert.DeserializeObject<AIModel>((string)br.Data);
            }
            return br;
        }

        /// <summary>鉴权（结果只记日志）
        /// 
        /// </summary>
        public void Register()
        {
            BaseResult br = new CYAIBLL().Registration("");
            Log.Info("AI鉴权" + (br.Success ? "成功" : "失败：" + string.Join(",", br.Message)));
        }

        /// <summary>新增学习：图片特征学习为销售的商品
        /// 
        /// </summary>
        public BaseResult Add(AIResult model)
        {
            // Add and Reinforce send the same name and feature payload; only the action name
            // differs.
            return CYAIUtil.Post("add", new { name = model.sales_name, model.feature });
        }

        /// <summary>强化学习：已学习的商品再加一个样本
        /// 
        /// </summary>
        public BaseResult Reinforce(AIResult model)
        {
            return CYAIUtil.Post("reinforce", new { name = model.sales_name, model.feature });
        }

        /// <summary>逐个删除商品的样本并报告进度
        /// 
        /// </summary>
        public BaseResult Delete(List<string> skus, BackgroundWorker bw)
        {
            BaseResult br = new BaseResult { Success = true };
            // A null worker means no cancellation and no progress; a cancelled run stops before
            // the next product.
            for (int i = 0; i < skus.Count && bw?.CancellationPending != true; i++)
            {
                br = CYAIUtil.Post("delete", new { skus = new[] { skus[i] } });
                // Progress is an integer percentage: with 3 products it reports 33, 66 and 100.
                bw?.ReportProgress((i + 1) * 100 / skus.Count);
            }
            // Only the last Post's result is returned; an empty list returns the initial success.
            return br;
        }
    }
}
