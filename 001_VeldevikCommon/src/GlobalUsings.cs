// `UI.X` inside Veldevik.* means the MitaVo toolkit.
global using UI = global::MitaVo;
