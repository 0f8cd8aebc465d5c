/*
 * Supplies the stage's scene definition and two unlockable definitions to the game's content
 * system. Register passes a new provider to the given delegate, the static-load step fills a
 * private pack from Plugin's fields, and the generate step copies that pack into the output.
 */
using System.Collections;
using RoR2;
using RoR2.ContentManagement;

namespace WetlandRooftops
{
	internal sealed class StageContent : IContentPackProvider
	{
		public string identifier => "local.wetlandrooftops";

		private readonly ContentPack pack = new ContentPack();
		
		internal static void Register(ContentManager.AddContentPackProviderDelegate add)
		{
			add(new StageContent());
		}

		public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
		{
			// Plugin's values are read at load time, not when Register runs.
			this.pack.sceneDefs.Add(new SceneDef[]
			{
				Plugin.Definition
			});

			this.pack.unlockableDefs.Add(new UnlockableDef[]
			{
				Plugin.EnvironmentLog,
				Plugin.NewtLog
			});
			
			args.ReportProgress(1f);
			yield break;
		}

		public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
		{
			// The pack's contents are copied into the output, so the private pack stays with this
			// provider.
			ContentPack.Copy(this.pack, args.output);
			args.ReportProgress(1f);
			yield break;
		}

		public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
		{
			// There is nothing to finalize, so completion is reported at once.
			args.ReportProgress(1f);
			yield break;
		}
	}
}
