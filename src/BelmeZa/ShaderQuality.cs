/*
 * Applies the current level's shader LOD cap to this object's material at start and again after
 * every quality change.
 */
using BelmeZa;

namespace BelmeZa
{
	internal class	ShaderQuality : UnityBehaviour
	{
		private void	Start()
		{
			// Applied once by hand before subscribing, because the event fires only on later
			// changes; reading Instance here can locate the manager lazily.
			this.QualityManager_OnQualityChange(QualityManager.Instance.CurrentQuality, QualityManager.Instance.m_QualitySettings[QualityManager.Instance.CurrentQuality]);
			QualityManager.OnQualityChange += this.QualityManager_OnQualityChange;
		}

		protected override void	OnDestroy()
		{
			base.OnDestroy();
			QualityManager.OnQualityChange -= this.QualityManager_OnQualityChange;
		}

		private void	QualityManager_OnQualityChange(int a_NewQuality, QualitySettings a_NewQualitySettings)
		{
			this.renderer.material.shader.maximumLOD = a_NewQualitySettings.m_ShaderLOD;
		}
	}
}
